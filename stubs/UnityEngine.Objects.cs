// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform, MonoBehaviour),
// written from this project's calls; not Unity's code. UnityHost drives it as the Unity player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
#pragma warning disable 660, 661 // Equality stays by reference; == adds Unity's "destroyed equals null".
	public class Object {
		internal bool m_Destroyed;
		public virtual string name { get; set; }

		private static bool Alive( Object o ) { return !ReferenceEquals( o, null ) && !o.m_Destroyed; }
		public static bool operator ==( Object a, Object b ) { return Alive( a ) || Alive( b ) ? ReferenceEquals( a, b ) : true; }
		public static bool operator !=( Object a, Object b ) { return !( a == b ); }
		public static implicit operator bool( Object o ) { return Alive( o ); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroys a GameObject, the only kind this project destroys, at the end of the frame.</summary>
		public static void Destroy( Object obj ) { Engine.s_ToDestroy.Add( (GameObject)obj ); }
		/// <summary>
		/// Only a GameObject is accepted here, so a component fails the cast; Unity takes a
		/// component and keeps its GameObject, and acts only on root objects, which this stub does
		/// not check.
		/// </summary>
		public static void DontDestroyOnLoad( Object target ) { ( (GameObject)target ).m_KeepOnLoad = true; }
		public static T FindObjectOfType< T >() where T : Object {
			return Engine.SceneObjects().SelectMany( go => go.m_Components ).OfType< T >().FirstOrDefault();
		}

		public static T Instantiate< T >( T original ) where T : Object { return Clone( original, null, true, null, null ); }
		public static T Instantiate< T >( T original, Transform parent ) where T : Object { return Clone( original, parent, false, null, null ); }
		public static T Instantiate< T >( T original, Transform parent, bool worldPositionStays ) where T : Object { return Clone( original, parent, worldPositionStays, null, null ); }
		public static T Instantiate< T >( T original, Vector3 position, Quaternion rotation ) where T : Object { return Clone( original, null, true, position, rotation ); }
		public static T Instantiate< T >( T original, Vector3 position, Quaternion rotation, Transform parent ) where T : Object { return Clone( original, parent, true, position, rotation ); }

		/// <summary>Copies the object and its children, then wakes the copy if it is active.</summary>
		private static T Clone< T >( T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation ) where T : Object {
			var component = original as Component;
			var source = component != null ? component.gameObject : original as GameObject;
			var copy = Copy( source, parent );
			copy.name += "(Clone)";
			if( position.HasValue ) {
				copy.transform.position = position.Value;
			} else if( worldPositionStays ) {
				copy.transform.position = source.transform.position;
			}
			if( rotation.HasValue ) {
				copy.transform.rotation = rotation.Value;
			}
			Engine.Refresh( copy );
			return component != null ? (T)(Object)copy.m_Components[ source.m_Components.IndexOf( component ) ] : (T)(Object)copy;
		}
		/// <summary>New components get the serialized fields (public or [SerializeField]); others keep their initial values.</summary>
		private static GameObject Copy( GameObject source, Transform parent ) {
			var copy = new GameObject( source.name, parent, false ) { m_ActiveSelf = source.m_ActiveSelf, layer = source.layer };
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach( var original in source.m_Components.Skip( 1 ) ) {
				var clone = copy.Attach( original.GetType() );
				for( var type = original.GetType(); type != typeof( MonoBehaviour ); type = type.BaseType ) {
					foreach( var field in type.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
						// Unlike Unity, a [NonSerialized] public field, or one whose type Unity
						// can't serialize, is copied here too. A reference to the original's own
						// objects still points at them, where Unity points it at the matching part
						// of the copy.
						if( !field.IsInitOnly && ( field.IsPublic || field.IsDefined( typeof( SerializeField ) ) ) ) {
							field.SetValue( clone, field.GetValue( original ) );
						}
					}
				}
			}
			foreach( Transform child in source.transform ) {
				Copy( child.gameObject, copy.transform );
			}
			return copy;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List< Component > m_Components = new List< Component >();
		internal bool m_ActiveSelf = true;
		/// <summary>Marks the root of a prefab: an asset, outside the scene.</summary>
		internal readonly bool m_IsAsset;
		internal bool m_KeepOnLoad;

		public Transform transform { get; }
		public int layer { get; set; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy {
			get { return m_ActiveSelf && !m_Destroyed && ( transform.parent == null ? !m_IsAsset : transform.parent.gameObject.activeInHierarchy ); }
		}

		public GameObject( string name ) : this( name, null, false ) {}
		internal GameObject( string name, Transform parent, bool isAsset ) {
			this.name = name;
			m_IsAsset = isAsset;
			transform = (Transform)Attach( typeof( Transform ) );
			transform.m_Parent = parent;
			transform.Siblings.Add( transform );
		}
		internal Component Attach( Type type ) {
			var component = (Component)Activator.CreateInstance( type, true );
			component.m_GameObject = this;
			m_Components.Add( component );
			return component;
		}

		public T AddComponent< T >() where T : Component {
			var component = (T)Attach( typeof( T ) );
			Engine.Refresh( this );
			return component;
		}
		public T GetComponent< T >() { return m_Components.OfType< T >().FirstOrDefault(); }
		public T[] GetComponents< T >() { return m_Components.OfType< T >().ToArray(); }
		public void SetActive( bool value ) {
			if( m_ActiveSelf != value ) {
				m_ActiveSelf = value;
				Engine.Refresh( this );
			}
		}
		/// <summary>The first object of the scene, active in the hierarchy, with that name.</summary>
		public static GameObject Find( string name ) {
			// Only names are compared here, so a path such as "Canvas/Spinner", which Unity's Find
			// accepts, finds nothing.
			return Engine.SceneObjects().FirstOrDefault( go => go.name == name );
		}
	}

	public class Component : Object {
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public T GetComponent< T >() { return m_GameObject.GetComponent< T >(); }
		public T[] GetComponents< T >() { return m_GameObject.GetComponents< T >(); }
	}

	public class MonoBehaviour : Component {
		internal bool m_Awoken, m_Enabled, m_Started;
		public Coroutine StartCoroutine( IEnumerator routine ) { return Engine.StartCoroutine( this, routine ); }
		public void StopCoroutine( Coroutine routine ) { routine.m_Stopped = true; }
		/// <summary>Nothing here calls Invoke, so nothing is ever invoking.</summary>
		public bool IsInvoking() { return false; }
	}

	/// <summary>Positions add up through the parents; rotation and scale are kept as given.</summary>
	public class Transform : Component, IEnumerable {
		internal Transform m_Parent;
		internal readonly List< Transform > m_Children = new List< Transform >();
		private static readonly List< Transform > s_NoSiblings = new List< Transform >();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = new Vector3( 1, 1, 1 );
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
		public Vector3 position {
			get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
			set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
		}
		public Transform parent { get { return m_Parent; } set { SetParent( value, true ); } }
		public int childCount { get { return m_Children.Count; } }

		internal List< Transform > Siblings {
			get { return m_Parent != null ? m_Parent.m_Children : gameObject.m_IsAsset ? s_NoSiblings : Engine.s_Roots; }
		}
		public Transform GetChild( int index ) { return m_Children[ index ]; }
		public int GetSiblingIndex() { return Siblings.IndexOf( this ); }
		public void SetSiblingIndex( int index ) {
			var siblings = Siblings;
			siblings.Remove( this );
			siblings.Insert( Math.Max( 0, Math.Min( index, siblings.Count ) ), this );
		}
		public void SetAsLastSibling() { SetSiblingIndex( int.MaxValue ); }
		public void SetParent( Transform parent, bool worldPositionStays ) {
			var world = position;
			Siblings.Remove( this );
			m_Parent = parent;
			Siblings.Add( this );
			if( worldPositionStays ) {
				position = world;
			}
			// No OnTransformParentChanged or OnTransformChildrenChanged message is sent here,
			// though Unity sends them when a parent changes.
			Engine.Refresh( gameObject );
		}
		/// <summary>
		/// This walks a copy of the children, so every child is visited even if the loop reparents
		/// it; Unity's enumerator reads the live children by index and would skip some.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform {}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class SerializeField : Attribute {}
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute {}
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class ExecuteInEditMode : Attribute {}
}
