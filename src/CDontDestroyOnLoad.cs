using UnityEngine;

/// <summary>
/// basic script that makes a scene object not get destroyed on loading a new scene.
/// </summary>
public class CDontDestroyOnLoad : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad( gameObject );
    }
}
