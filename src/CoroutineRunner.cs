/*
 * Supplies a lazily created, persistent component on which objects that cannot run coroutines
 * themselves can start them.
 */
using UnityEngine;

// https://forum.unity.com/threads/starting-a-coroutine-from-a-plain-c-sharp-object-class.442680/
public class CoroutineRunner : MonoBehaviour
{
    private static CoroutineRunner _Instance;

    public static CoroutineRunner Instance
    {
        get
        {
            // A destroyed runner also compares equal to null, so a new object is made and kept
            // across scene loads.
            if ( _Instance == null )
            {
                var go = new GameObject( "CoroutineRunner" );
                DontDestroyOnLoad( go );
                _Instance = go.AddComponent<CoroutineRunner>();
            }

            return _Instance;
        }

        private set
        {
            _Instance = value;
        }
    }
}
