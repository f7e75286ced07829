using UnityEngine;

/// <summary>
/// Thin wrapper over the functionality to deactivate the direct children on startup.
/// </summary>
public class CDeactivateChildren : MonoBehaviour
{
	void Awake()
	{
		// Only the direct children are touched; grandchildren keep their own active state.
		foreach( Transform child in transform )
		{
			GameObject childObject = child.gameObject;
			if( childObject.activeSelf )
			{
				childObject.SetActive( false );
			}
		}
	}
}
