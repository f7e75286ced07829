/*
 * On Start, spawns one prefab drawn from a serialized weighted list at this object's position. The
 * public helpers pick a random element from a weighted list or any sequence, copy it with the
 * prefab's own rotation, and activate the copy when asked.
 */
using System;
using System.Linq;
using UnityEngine;

public class CInstantiateObject : MonoBehaviour {
	[SerializeField]
	private CWeightedTransformList m_Prefabs;

	void Start() {
		if( m_Prefabs != null ) {
			InstantiateRandom( m_Prefabs, transform.position );
		}
	}

	#region Public utility
	/// <summary>Almost like normal Instantiate except it sets active state and returns a valid object.</summary>
	/// <returns>The created object if Instantiated, null if input obj is null.</returns>
	private static T Instantiate< T >( T obj, Vector3 position, bool activate ) where T : Component {
		T ret = null;
		if( obj != null ) {
			ret = Instantiate( obj, position, obj.transform.rotation );
			if( activate && !ret.gameObject.activeSelf ) {
				ret.gameObject.SetActive( true );
			}
		}
		return ret;
	}
	public static T InstantiateRandom< T >( CWeightedObjectList< T > objs, Vector3 position, bool activate = true ) where T : Component {
		return Instantiate( objs.GetObject(), position, activate );
	}
	public static T InstantiateRandom< T >( System.Collections.Generic.IEnumerable< T > objs, Vector3 position, bool activate = true ) where T : Component {
		return Instantiate( GetRandom( objs ), position, activate );
	}
	public static T GetRandom< T >( System.Collections.Generic.IEnumerable< T > objs ) where T : class {
		// The integer Random.Range excludes its upper bound, so three items give index 0, 1 or 2;
		// an empty sequence gives index 0 and thus null, which Instantiate passes back as null.
		return objs.ElementAtOrDefault( UnityEngine.Random.Range( 0, objs.Count() ) );
	}
	#endregion
}
