// Stand-in for the Unity player, written from this project's calls; not Unity's code. Engine holds the scene, sends
// the scripts' messages, runs coroutines and destroys; UnityHost is the player's part that a program or test calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host's part: loads scenes, runs frames, registers prefabs as assets, sets serialized fields, and says which
/// platform this is.
/// </summary>
public static class UnityHost {
	/// <summary>Makes the calling thread the engine's main thread: awaits in scripts continue in its frames.</summary>
	public static void EnterMainThread() {
		SynchronizationContext.SetSynchronizationContext( Engine.s_Context );
	}

	/// <summary>
	/// Destroys every object not kept by DontDestroyOnLoad, lets build make the new scene's objects, then sends them
	/// Awake and OnEnable once all are there.
	/// </summary>
	public static void LoadScene( Action build = null ) {
		foreach( var root in Engine.s_Roots.ToArray() ) {
			if( !root.gameObject.m_KeepOnLoad ) {
				Engine.DestroyNow( root.gameObject );
			}
		}
		Engine.s_Loading = true;
		try {
			build?.Invoke();
		} finally {
			Engine.s_Loading = false;
		}
		foreach( var root in Engine.s_Roots.ToArray() ) {
			Engine.Refresh( root.gameObject );
		}
	}

	/// <summary>
	/// One frame: time advances, started loads complete, awaits continue, Start then Update, coroutines resume, and
	/// the objects destroyed meanwhile go.
	/// </summary>
	public static void RunFrame( float seconds = 1f / 60 ) {
		Time.time += seconds;
		var operations = Engine.s_Operations.ToArray();
		Engine.s_Operations.Clear();
		foreach( var operation in operations ) {
			operation.Complete();
		}
		Engine.s_Context.RunPosted();

		var behaviours = Engine.SceneObjects().SelectMany( go => go.m_Components.OfType< MonoBehaviour >() ).ToArray();
		foreach( var behaviour in behaviours.Where( b => b.m_Enabled && !b.m_Started ) ) {
			behaviour.m_Started = true;
			Engine.Send( behaviour, "Start" );
		}
		foreach( var behaviour in behaviours.Where( b => b.m_Enabled && b.m_Started ) ) {
			Engine.Send( behaviour, "Update" );
		}

		foreach( var coroutine in Engine.s_Coroutines.ToArray() ) {
			if( !coroutine.m_Stopped && ( coroutine.m_Realtime ? Time.s_RealTime.Elapsed.TotalSeconds : Time.time ) >= coroutine.m_ResumeAt ) {
				Engine.Step( coroutine );
			}
		}
		Engine.s_Coroutines.RemoveAll( c => c.m_Stopped );

		var destroyed = Engine.s_ToDestroy.ToArray();
		Engine.s_ToDestroy.Clear();
		foreach( var go in destroyed ) {
			Engine.DestroyNow( go );
		}
	}

	/// <summary>
	/// An empty prefab: an asset out of the scene, under a Resources path and in an asset bundle (named asset, or its
	/// own name), where given.
	/// </summary>
	public static GameObject Prefab( string name, string resourcePath = null, string bundle = null, string asset = null ) {
		var prefab = new GameObject( name, null, true );
		if( resourcePath != null ) {
			Resources.s_Prefabs[ resourcePath ] = prefab;
		}
		if( bundle != null ) {
			Dictionary< string, GameObject > assets;
			if( !AssetBundle.s_Files.TryGetValue( bundle, out assets ) ) {
				AssetBundle.s_Files[ bundle ] = assets = new Dictionary< string, GameObject >();
			}
			assets[ asset ?? name ] = prefab;
		}
		return prefab;
	}

	/// <summary>Sets a serialized field by name, as loading a scene does; an enum field takes its value's name.</summary>
	public static void SetField( object target, string fieldName, object value ) {
		for( var type = target.GetType(); type != null; type = type.BaseType ) {
			var field = type.GetField( fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
			if( field != null ) {
				field.SetValue( target, field.FieldType.IsEnum ? Enum.Parse( field.FieldType, value.ToString() ) : value );
				return;
			}
		}
		throw new MissingFieldException( target.GetType().Name, fieldName );
	}

	/// <summary>A device, or the editor in edit or play mode, instead of a player on this machine.</summary>
	public static void SetPlatform( RuntimePlatform platform, bool isEditor = false, bool isPlaying = true ) {
		Application.platform = platform;
		Application.isEditor = isEditor;
		Application.isPlaying = isPlaying;
	}
}

namespace UnityEngine {
	internal static class Engine {
		internal static readonly List< Transform > s_Roots = new List< Transform >();
		internal static readonly List< GameObject > s_ToDestroy = new List< GameObject >();
		internal static readonly List< AsyncOperation > s_Operations = new List< AsyncOperation >();
		internal static readonly List< Coroutine > s_Coroutines = new List< Coroutine >();
		internal static readonly MainThreadContext s_Context = new MainThreadContext();
		/// <summary>While a scene loads, Awake and OnEnable wait until all its objects are there.</summary>
		internal static bool s_Loading;

		/// <summary>The scene's objects that are active in the hierarchy, depth first.</summary>
		internal static IEnumerable< GameObject > SceneObjects() {
			return Tree( s_Roots ).Select( t => t.gameObject ).Where( go => go.activeInHierarchy );
		}
		private static IEnumerable< Transform > Tree( IEnumerable< Transform > transforms ) {
			foreach( var t in transforms.ToArray() ) {
				yield return t;
				foreach( var descendant in Tree( t.m_Children ) ) {
					yield return descendant;
				}
			}
		}

		/// <summary>Sends Awake and OnEnable, or OnDisable, as the object's place in the active hierarchy now asks.</summary>
		internal static void Refresh( GameObject go ) {
			if( s_Loading || go.m_Destroyed ) {
				return;
			}
			bool active = go.activeInHierarchy;
			foreach( var behaviour in go.m_Components.OfType< MonoBehaviour >().ToArray() ) {
				if( !active ) {
					Disable( behaviour );
				} else if( go.activeInHierarchy ) {
					if( !behaviour.m_Awoken ) {
						behaviour.m_Awoken = true;
						Send( behaviour, "Awake" );
					}
					// Awake may have deactivated the object, as CLoadingSpinnerGraphic does.
					if( !behaviour.m_Enabled && go.activeInHierarchy ) {
						behaviour.m_Enabled = true;
						Send( behaviour, "OnEnable" );
					}
				}
			}
			foreach( Transform child in go.transform ) {
				Refresh( child.gameObject );
			}
		}
		private static void Disable( MonoBehaviour behaviour ) {
			if( behaviour.m_Enabled ) {
				behaviour.m_Enabled = false;
				foreach( var coroutine in s_Coroutines.Where( c => ReferenceEquals( c.m_Owner, behaviour ) ) ) {
					coroutine.m_Stopped = true;
				}
				Send( behaviour, "OnDisable" );
			}
		}
		internal static void DestroyNow( GameObject go ) {
			if( go.m_Destroyed ) {
				return;
			}
			foreach( Transform child in go.transform ) {
				DestroyNow( child.gameObject );
			}
			foreach( var behaviour in go.m_Components.OfType< MonoBehaviour >() ) {
				Disable( behaviour );
				if( behaviour.m_Awoken ) {
					Send( behaviour, "OnDestroy" );
				}
			}
			go.transform.Siblings.Remove( go.transform );
			go.m_Destroyed = true;
			foreach( var component in go.m_Components ) {
				component.m_Destroyed = true;
			}
		}

		/// <summary>Calls the message's most derived declaration, whatever its access; an exception is logged as an error.</summary>
		internal static void Send( MonoBehaviour behaviour, string message, params object[] args ) {
			for( var type = behaviour.GetType(); type != typeof( MonoBehaviour ); type = type.BaseType ) {
				var method = type.GetMethod( message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				if( method != null ) {
					try {
						method.Invoke( behaviour, args );
					} catch( TargetInvocationException e ) {
						Debug.LogError( e.InnerException.GetType().Name + ": " + e.InnerException.Message );
					}
					return;
				}
			}
		}

		internal static Coroutine StartCoroutine( MonoBehaviour owner, System.Collections.IEnumerator routine ) {
			if( !owner.gameObject.activeInHierarchy ) {
				Debug.LogError( "Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!" );
				return null;
			}
			var coroutine = new Coroutine { m_Owner = owner, m_Routine = routine };
			s_Coroutines.Add( coroutine );
			Step( coroutine );
			return coroutine;
		}
		/// <summary>Runs the routine to its next yield and notes when it resumes: a null resumes in the next frame.</summary>
		internal static void Step( Coroutine coroutine ) {
			bool more;
			try {
				more = coroutine.m_Routine.MoveNext();
			} catch( Exception e ) {
				Debug.LogError( e.GetType().Name + ": " + e.Message );
				more = false;
			}
			if( !more ) {
				coroutine.m_Stopped = true;
				return;
			}
			var seconds = coroutine.m_Routine.Current as WaitForSeconds;
			var realtime = coroutine.m_Routine.Current as WaitForSecondsRealtime;
			coroutine.m_Realtime = realtime != null;
			coroutine.m_ResumeAt = seconds != null ? Time.time + seconds.m_Seconds
				: realtime != null ? Time.s_RealTime.Elapsed.TotalSeconds + realtime.m_Seconds : 0;
		}
	}

	/// <summary>Continuations posted from any thread run on the main thread, in its next frame.</summary>
	internal sealed class MainThreadContext : SynchronizationContext {
		private readonly ConcurrentQueue< KeyValuePair< SendOrPostCallback, object > > m_Posted = new ConcurrentQueue< KeyValuePair< SendOrPostCallback, object > >();
		public override void Post( SendOrPostCallback d, object state ) {
			m_Posted.Enqueue( new KeyValuePair< SendOrPostCallback, object >( d, state ) );
		}
		internal void RunPosted() {
			KeyValuePair< SendOrPostCallback, object > posted;
			for( int count = m_Posted.Count; count > 0 && m_Posted.TryDequeue( out posted ); count-- ) {
				posted.Key( posted.Value );
			}
		}
	}
}
