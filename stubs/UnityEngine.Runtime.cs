// Stand-in for the Unity engine's runtime services (time, logging, application, layers, assets, coroutine waits,
// events, and an Android device), written from this project's calls; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }
	}

	public class YieldInstruction {}
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal bool m_Stopped;
		internal bool m_Realtime;
		internal double m_ResumeAt;
	}
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float m_Seconds;
		public WaitForSeconds( float seconds ) { m_Seconds = seconds; }
	}
	public class WaitForSecondsRealtime {
		internal readonly float m_Seconds;
		public WaitForSecondsRealtime( float time ) { m_Seconds = time; }
	}

	/// <summary>Game time advances with the frames that UnityHost runs; real time is the machine's clock.</summary>
	public static class Time {
		public static float time { get; internal set; }
		internal static readonly Stopwatch s_RealTime = Stopwatch.StartNew();
	}

	/// <summary>One line each on standard output, with its kind.</summary>
	public static class Debug {
		/// <summary>
		/// The context argument is ignored here, in all three methods; in Unity it marks the object
		/// a console line belongs to.
		/// </summary>
		public static void Log( object message, Object context = null ) { Console.WriteLine( "Log: " + message ); }
		public static void LogWarning( object message, Object context = null ) { Console.WriteLine( "Warning: " + message ); }
		public static void LogError( object message, Object context = null ) { Console.WriteLine( "Error: " + message ); }
	}

	public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }

	/// <summary>A player on this machine; UnityHost.SetPlatform makes it an editor or a device.</summary>
	public static class Application {
		public static string persistentDataPath { get; } =
			Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), "unity-stand-in", "persistent" ) ).FullName;
		public static string streamingAssetsPath { get; } = Path.Combine( AppContext.BaseDirectory, "StreamingAssets" );
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get; internal set; }
		public static bool isPlaying { get; internal set; } = true;
	}

	public static class Random {
		private static readonly System.Random s_Random = new System.Random();
		/// <summary>max is excluded.</summary>
		public static int Range( int min, int max ) { return min < max ? s_Random.Next( min, max ) : min; }
		/// <summary>
		/// NextDouble stays below 1, so max is reached only through float rounding; Unity's float
		/// Range includes max.
		/// </summary>
		public static float Range( float min, float max ) { return min + (float)s_Random.NextDouble() * ( max - min ); }
	}

	/// <summary>Layers as the project's ProjectSettings/TagManager.asset lists them, built-in ones first.</summary>
	public struct LayerMask {
		private static string[] s_Layers;
		public static int NameToLayer( string layerName ) {
			if( s_Layers == null ) {
				s_Layers = File.ReadAllLines( Path.Combine( AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset" ) )
					.SkipWhile( line => line.Trim() != "layers:" ).Skip( 1 )
					.TakeWhile( line => line.TrimStart().StartsWith( "-" ) )
					.Select( line => line.Trim().Substring( 1 ).Trim() ).ToArray();
			}
			return string.IsNullOrEmpty( layerName ) ? -1 : Array.IndexOf( s_Layers, layerName );
		}
	}

	/// <summary>Prefabs that UnityHost.Prefab registered under a Resources path.</summary>
	public static class Resources {
		internal static readonly Dictionary< string, GameObject > s_Prefabs = new Dictionary< string, GameObject >();
		public static T Load< T >( string path ) where T : Object {
			GameObject prefab;
			return s_Prefabs.TryGetValue( path, out prefab ) ? AssetAs< T >( prefab ) : null;
		}
		/// <summary>The prefab itself, or for a component type that component of its root.</summary>
		internal static T AssetAs< T >( GameObject prefab ) where T : Object {
			return prefab as T ?? prefab.GetComponent< T >();
		}
	}

	/// <summary>Completed by the engine in the frame after it was started.</summary>
	public class AsyncOperation : YieldInstruction {
		private Action< AsyncOperation > m_Completed;
		public bool isDone { get; private set; }
		public event Action< AsyncOperation > completed {
			add { if( isDone ) value( this ); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
		internal AsyncOperation() { Engine.s_Operations.Add( this ); }
		internal void Complete() {
			isDone = true;
			m_Completed?.Invoke( this );
		}
	}
	public class AssetBundleCreateRequest : AsyncOperation {
		public AssetBundle assetBundle { get; internal set; }
	}
	public class AssetBundleRequest : AsyncOperation {
		public Object asset { get; internal set; }
	}

	/// <summary>Bundles are the ones UnityHost.Prefab registered, found by the file name of the path.</summary>
	public class AssetBundle : Object {
		internal static readonly Dictionary< string, Dictionary< string, GameObject > > s_Files = new Dictionary< string, Dictionary< string, GameObject > >();
		private static readonly HashSet< string > s_Loaded = new HashSet< string >();
		private Dictionary< string, GameObject > m_Assets;

		public static AssetBundleCreateRequest LoadFromFileAsync( string path ) {
			var request = new AssetBundleCreateRequest();
			var file = Path.GetFileName( path );
			Dictionary< string, GameObject > assets;
			if( s_Loaded.Contains( file ) ) {
				Debug.LogError( "The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded." );
			} else if( !s_Files.TryGetValue( file, out assets ) ) {
				Debug.LogError( "Unable to open archive file: " + path );
			} else {
				s_Loaded.Add( file );
				request.assetBundle = new AssetBundle { name = file, m_Assets = assets };
			}
			return request;
		}
		public AssetBundleRequest LoadAssetAsync< T >( string name ) where T : Object {
			GameObject prefab;
			return new AssetBundleRequest { asset = m_Assets.TryGetValue( name, out prefab ) ? Resources.AssetAs< T >( prefab ) : null };
		}
	}

	/// <summary>Device stand-in: answers UnityPlayer.currentActivity, getFilesDir() and getCanonicalPath().</summary>
	public class AndroidJavaObject : IDisposable {
		/// <summary>The folder that this object stands for, when it is a java.io.File.</summary>
		private readonly string m_Path;
		internal AndroidJavaObject( string path ) { m_Path = path; }
		public T Call< T >( string methodName, params object[] args ) {
			switch( methodName ) {
				case "getFilesDir":
					return (T)(object)new AndroidJavaObject( Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), "unity-stand-in", "device", "files" ) ).FullName );
				case "getCanonicalPath":
					return (T)(object)Path.GetFullPath( m_Path );
			}
			// This stub throws a plain Exception, where Unity throws AndroidJavaException.
			throw new Exception( "java.lang.NoSuchMethodError: " + methodName );
		}
		/// <summary>
		/// This does nothing here; Unity's Dispose releases the reference to the Java object.
		/// </summary>
		public void Dispose() {}
	}
	public class AndroidJavaClass : AndroidJavaObject {
		private readonly string m_ClassName;
		/// <summary>
		/// Any class name is accepted here; Unity looks the class up when it is constructed and
		/// throws if the class is missing.
		/// </summary>
		public AndroidJavaClass( string className ) : base( null ) { m_ClassName = className; }
		public T GetStatic< T >( string fieldName ) {
			if( m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ) {
				return (T)(object)new AndroidJavaObject( null );
			}
			throw new Exception( "java.lang.NoSuchFieldError: " + m_ClassName + "." + fieldName );
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public class UnityEvent {
		private UnityAction m_Calls;
		public void AddListener( UnityAction call ) { m_Calls += call; }
		public void Invoke() { m_Calls?.Invoke(); }
	}
}
