using UnityEngine;

/// <summary>
/// Class used to clone or instantiate other objects on startup.
///
/// Useful when wanting to spawn one or more copies of one or more child transforms,
/// using one object that is destroyed on startup.
/// </summary>
public class CCloneOrInstantiate : MonoBehaviour {
	[SerializeField]
	private int m_Copies = 1;
	[SerializeField]
	private Transform m_CloneInsteadOfThis;
	[SerializeField]
	private string m_OptionalResourcePath = null;
	[SerializeField]
	private bool m_ForceEnable = false;
	[SerializeField]
	private bool m_ForceDisable = false;
	[SerializeField]
	private bool m_ForceOriginalNaming = false;

	private enum ParentBehavior {
		AsSibling,
		AsChild
	}
	[SerializeField]
	private ParentBehavior m_ParentAfterInstantiate = ParentBehavior.AsSibling;

	// Data to store
	[HideInInspector][SerializeField]
	private bool m_AlreadyCloned = false;


	void Awake() {
		if( !m_AlreadyCloned ) {
			var transformToClone = 
				m_CloneInsteadOfThis != null ?
					m_CloneInsteadOfThis :
					( !string.IsNullOrEmpty( m_OptionalResourcePath ) ?
						Resources.Load< Transform >( m_OptionalResourcePath ) :
						transform
					);
			Clone( transformToClone );
		}
	}

	/// <summary>
	/// Control cloning of the object on awake
	/// </summary>
	private void Clone( Transform cachedTransform ) {
		// Cache some data
		bool wasActive = cachedTransform.gameObject.activeSelf;
		// Zero or a negative count makes no copies, but the cleanup below still runs.
		int count = m_Copies;
		Vector3 localPosition = cachedTransform.localPosition;
		Quaternion rot = cachedTransform.localRotation;
		Vector3 scale = cachedTransform.localScale;

		// Serialized, so clones of this object, which carry this component, skip cloning in their
		// Awake instead of multiplying.
		m_AlreadyCloned = true;

		for( int i = 0; i < count; i++ ) {
			Transform copy = Instantiate( cachedTransform );

			// RectTransforms keep their local layout through SetParent(false); plain transforms
			// get their local values copied back after reparenting.
			if( copy is RectTransform ) {
				copy.SetParent( ( m_ParentAfterInstantiate == ParentBehavior.AsSibling ? transform.parent : transform ), false );
			} else {
				copy.parent = ( m_ParentAfterInstantiate == ParentBehavior.AsSibling ? transform.parent : transform );

				copy.localPosition = localPosition;
				copy.localRotation = rot;
				copy.localScale = scale;
			}

			// Append number to name
			copy.name += i.ToString( "00" );

			// Reset name to original
			if( m_ForceOriginalNaming ) {
				copy.gameObject.name = cachedTransform.name;
			}

			// Allow user to choose the active state of the new copy
			if( m_ForceDisable && wasActive ) {
				copy.gameObject.SetActive( false );
			}
			if( m_ForceEnable && !wasActive ) {
				copy.gameObject.SetActive( true );
			}
		}

		// Destroy our gameobject if necessary
		bool hasOtherComponents = false;
		var components = GetComponents< Component >();
		for( int i = 0; i < components.Length; i++ ) {
			// Any other component keeps the holder alive, because it may still be needed.
			if( !( components[ i ] is Transform ) && !( components[ i ] is CCloneOrInstantiate ) ) {
				hasOtherComponents = true;
				break;
			}
		}
		if( /* no other components */
			!hasOtherComponents &&
			/* no children left */
			transform.childCount == 0 ) {
			// Clones made as children keep the holder alive, because they are counted in
			// childCount.
			Destroy( gameObject );
		}
	}
}
