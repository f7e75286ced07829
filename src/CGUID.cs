/*
 * Gives each object a serialized random GUID string on Awake when it has none. In the editor,
 * objects are tracked in a static set, so a stored GUID equal to another tracked object's is
 * logged as an error in play mode or replaced with a new one in edit mode. ToString returns the
 * GUID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CGUID : MonoBehaviour {
	/// <summary>
	/// Holds the objects whose Awake ran in the editor; removed on destroy.
	/// </summary>
	private static HashSet< CGUID > s_AllGUID = new HashSet< CGUID >();
	[SerializeField]
	private string m_Guid;



	private void Awake() {
		// A freshly generated GUID skips the collision scan.
		if( string.IsNullOrEmpty( m_Guid ) ) {
			m_Guid = Guid.NewGuid().ToString();
			if( Application.isEditor ) {
				s_AllGUID.Add( this );
			}
		} else if( Application.isEditor ) {
			s_AllGUID.Add( this );
			foreach( var g in s_AllGUID ) {
				if( g != this &&
					g.m_Guid != null &&
					g.m_Guid.Equals( m_Guid ) ) {
					if( Application.isPlaying ) {
						Debug.LogError( "Must fix colliding GUIDs: " + m_Guid + " (see next error messages):" );
						Debug.LogError( g.transform.FullObjectPath(), g );
						Debug.LogError( transform.FullObjectPath(), this );
					} else {
						Debug.LogWarning( "Auto-fixing colliding GUIDs: " + m_Guid + " (see next log messages):" );
						Debug.Log( g.transform.FullObjectPath(), g );
						Debug.Log( transform.FullObjectPath(), this );
						m_Guid = System.Guid.NewGuid().ToString();
					}
					break;
				}
			}
		}
	}
	void OnDestroy() {
		s_AllGUID.Remove( this );
	}

	public override string ToString() {
		return m_Guid;
	}
}
