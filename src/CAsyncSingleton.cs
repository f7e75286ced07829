using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Asynchronously loaded singleton. Currently only supports loading via asset bundle.
/// </summary>
public abstract class CAsyncSingleton<T> : CAsyncSingletonBase where T : CAsyncSingleton<T> {
	/// <summary>
	/// May hold the prefab component from the bundle rather than a scene object until
	/// CreateInstance runs; check m_IsInstantiated before relying on it.
	/// </summary>
	public static T InstanceNoCheck { get { return _Instance; } } // Acts like a Nullable<T> in that it can be null. "NoCheck" is a bit of a misnomer.
	/// <summary>
	/// Prefab component from the asset bundle, kept so later CreateInstance calls can clone it
	/// without loading again.
	/// </summary>
	private static T _InstanceInBundle;
	private static T _Instance;
	private CancellationTokenSource m_CloseCancellation;
	private bool m_IsInstantiated;

	/// <summary>
	/// Shared across concurrent callers so the bundle is loaded once; cleared in OnDestroy so a
	/// later load starts fresh.
	/// </summary>
	private static Task<T> m_LoadAsyncTask;
	private static Task m_InstantiateAsyncTask;

	/// <summary>
	/// Static per closed generic type, so each singleton type gets its own logger context.
	/// </summary>
	protected static System.Lazy<Serilog.ILogger> m_Logger = SerilogExtensions.ForContext<T>();



	#region Unity API
	/// <summary>
	/// A second copy logs an error and stays unregistered, so the first instance keeps ownership.
	/// </summary>
	protected void Awake() {
		if( _Instance != null && _Instance != this ) {
			Debug.LogError( "More than one singleton in scene! type=" + typeof( T ), this );
			return;
		}

		RegisterInstance();
	}
	protected virtual void OnEnable() {
		m_Logger.Verbose( "OnEnable, canceling delayed destroy if applicable" );
		// Re-enabling the object keeps a pending DelayedDestroyAsync from destroying it.
		CancelDelayedDestroy();
	}
	protected virtual void OnDisable() {
		m_Logger.Verbose( "OnDisable" );
	}
	/// <summary>
	/// Only clears the statics this object owns, so destroying a duplicate does not drop the real
	/// instance.
	/// </summary>
	protected void OnDestroy() {
		if( _Instance == null || _Instance == this ) {
			_Instance = null;
		}
		if( _InstanceInBundle == null || _InstanceInBundle == this ) {
			_InstanceInBundle = null;
		}

		// Cached tasks are reset so a later LoadAsync or InstantiateAsync rebuilds the object
		// instead of returning a finished task.
		m_InstantiateAsyncTask = null;
		m_LoadAsyncTask = null;
	}
	#endregion

	#region Init
	private void RegisterInstance() {
		_Instance = this as T;
		m_IsInstantiated = true;
	}
	#endregion

	#region Loading entry points
	public static async Task<T> LoadAsync() {
		if( _Instance != null ) {
			m_Logger.Verbose( "LoadAsync returning early" );
			return _Instance;
		}
		m_Logger.Verbose( "LoadAsync" );

		// Double-checked lock so callers racing here share one task.
		if( m_LoadAsyncTask == null ) {
			lock( typeof( CAsyncSingleton<T> ) ) {
				if( m_LoadAsyncTask == null ) {
					m_LoadAsyncTask = _LoadAsync();
				}
			}
		}
		return await m_LoadAsyncTask;
	}
	/// <summary>Loads a prefab from an asset bundle.</summary>
	private static async Task<T> _LoadAsync() {
		if( _Instance != null ) {
			m_Logger.Verbose( "_LoadAsync: logic not needed" );
		} else {
			if( _InstanceInBundle != null ) {
				m_Logger.Verbose( "_LoadAsync skipping slow logic" );
			} else {
				m_Logger.Verbose( "_LoadAsync getting from CAssetSpec" );
				var attr = typeof(T).GetCustomAttribute<SingletonAssetSpecAttribute>( false );
				if( attr == null ) {
					throw new Exception( string.Format( "Class {0} does not have a {1}.", typeof( T ), "SingletonAssetSpecAttribute" ) );
				}
				// Stores the prefab, not a scene object; _Instance points at it until
				// CreateInstance replaces it.
				_InstanceInBundle = (await CAssetSpec.GetAssetAsync<GameObject>( attr.m_AssetBundle, attr.m_AssetName ))
					.GetComponent<T>();
			}
			_Instance = _InstanceInBundle;
		}
		return _Instance;
	}

	/// <summary>Instantiates the object if needed and opens it, showing CLoadingSpinnerGraphic meanwhile if that exists.</summary>
	public static async Task<T> OpenAsync() {
		m_Logger.Verbose( "OpenAsync" );
		// A null resource in using is allowed, so the spinner guard is optional.
		using( (CSingleton<CLoadingSpinnerGraphic>.InstanceNoCheck == null) ? null : CSingleton<CLoadingSpinnerGraphic>.InstanceNoCheck.ShowGuard() ) {
			await InstantiateAsync();
			InstanceNoCheck.Open();
			return InstanceNoCheck;
		} // using
	}


	/// <summary>Instantiate object only if not done already.</summary>
	protected static async Task InstantiateAsync() {
		// Returns early only when a scene copy is registered; a prefab sitting in _Instance still
		// goes through instantiation.
		if( InstanceNoCheck != null && InstanceNoCheck.m_IsInstantiated ) {
			m_Logger.Verbose( "InstantiateAsync: returning early" );
			return;
		}
		m_Logger.Verbose( "InstantiateAsync" );

		if( m_InstantiateAsyncTask == null ) {
			lock( typeof( CAsyncSingleton<T> ) ) {
				if( m_InstantiateAsyncTask == null ) {
					m_InstantiateAsyncTask = _InstantiateAsync();
				}
			}
		}
		await m_InstantiateAsyncTask;
	}
	/// <summary>Instantiates an object from prefab if it wasn't already instantiated in scene.</summary>
	private static async Task _InstantiateAsync() {
		m_Logger.Verbose( "_InstantiateAsync, has instance: {HasInstance}, is instantiated: {Instantiated}", InstanceNoCheck != null, InstanceNoCheck?.m_IsInstantiated );
		// No instance at all: load the prefab first, then clone it into the scene.
		if( InstanceNoCheck == null ) {
			(await LoadAsync()).CreateInstance();
		} else if( !InstanceNoCheck.m_IsInstantiated ) {
			// Call CreateInstance if a singleton object already exists in the scene.
			// This happens because Unity will instantiate scripts set up in the scene even if
			// this singleton was already loaded through LoadAsync.
			// CreateInstance registers the existing object as the instance so other objects can use it.
			InstanceNoCheck.CreateInstance();
		}
	}
	#endregion



	/// <summary>
	/// Opens the window.
	/// </summary>
	protected virtual void Open() {
		m_Logger.Verbose( "Open" );

		// The parent is re-resolved on each open, since the named parent object may have been
		// recreated.
		ResetSingletonParent();
		gameObject.SetActive( true );
	}
	/// <summary>
	/// Returns false for a null or empty name, and also when no object with that name is active in
	/// the scene.
	/// </summary>
	private bool TryGetParent( string parentName, out Transform parent ) {
		// If a parent was given, find it.
		if( !string.IsNullOrEmpty( parentName ) ) {
			var parentObj = GameObject.Find( parentName );
			if( parentObj != null ) {
				parent = parentObj.transform;
				return true;
			} else {
				Debug.LogWarning( string.Format( "Parent for {0} is specified as {1} but can't be found.", this, parentName ), this );
			}
		}

		parent = null;
		return false;
	}

	#region Instantiation
	/// <summary>
	/// Creates the instance of this asset.
	/// </summary>
	/// <returns>The instance.</returns>
	public T CreateInstance() {
		m_Logger.Verbose( "CreateInstance0 (m_IsInstantiated={Instantiated})", m_IsInstantiated );
		// Called on a scene copy, this returns the registered instance instead of cloning again.
		if( m_IsInstantiated ) {
			return _Instance;
		}

		// Can't register the new instance yet because of Awake timing offsets. Too expensive to force execution order
		// on all sibling objects that can't be dependent on each other at startup anyway.
		_Instance = null;

		T obj;
		Transform parent;
		if( TryGetParent( _InstanceInBundle.__SingletonParent, out parent ) ) {
			obj = Instantiate( _InstanceInBundle, parent );
		} else {
			// Falls back to the scene root when the named parent is missing.
			obj = Instantiate( _InstanceInBundle ); // If parent not found, parent to root of hierarchy.
		}
		Reorder( obj );
		obj.RegisterInstance();
		return obj;
	}
	/// <summary>Same as normal CreateInstance, except allows manual specification of the parent.</summary>
	public T CreateInstance( Transform parent ) {
		m_Logger.Verbose( "CreateInstance1 (m_IsInstantiated={Instantiated})", m_IsInstantiated );
		if( m_IsInstantiated ) {
			return _Instance;
		}

		// Can't register the new instance yet because of Awake timing offsets. Too expensive to force execution order
		// on all sibling objects that can't be dependent on each other at startup anyway.
		_Instance = null;

		// A null parent places the clone at the scene root.
		var obj = Instantiate( _InstanceInBundle, parent );
		Reorder( obj );
		obj.RegisterInstance();
		return obj;
	}
	public T CreateInstance( Transform parent, bool worldPositionStays ) {
		m_Logger.Verbose( "CreateInstance2 (m_IsInstantiated={Instantiated})", m_IsInstantiated );
		if( m_IsInstantiated ) {
			return _Instance;
		}

		// Can't register the new instance yet because of Awake timing offsets. Too expensive to force execution order
		// on all sibling objects that can't be dependent on each other at startup anyway.
		_Instance = null;

		var obj = Instantiate( _InstanceInBundle, parent, worldPositionStays );
		Reorder( obj );
		obj.RegisterInstance();
		return obj;
	}
	public T CreateInstance( Vector3 position, Quaternion rotation ) {
		m_Logger.Verbose( "CreateInstance3 (m_IsInstantiated={Instantiated})", m_IsInstantiated );
		if( m_IsInstantiated ) {
			return _Instance;
		}

		// Can't register the new instance yet because of Awake timing offsets. Too expensive to force execution order
		// on all sibling objects that can't be dependent on each other at startup anyway.
		_Instance = null;

		T obj;
		Transform parent;
		if( TryGetParent( _InstanceInBundle.__SingletonParent, out parent ) ) {
			obj = Instantiate( _InstanceInBundle, position, rotation, parent );
		} else {
			obj = Instantiate( _InstanceInBundle, position, rotation );
		}
		Reorder( obj );
		obj.RegisterInstance();
		return obj;
	}
	public T CreateInstance( Vector3 position, Quaternion rotation, Transform parent ) {
		m_Logger.Verbose( "CreateInstance4 (m_IsInstantiated={Instantiated})", m_IsInstantiated );
		if( m_IsInstantiated ) {
			return _Instance;
		}

		// Can't register the new instance yet because of Awake timing offsets. Too expensive to force execution order
		// on all sibling objects that can't be dependent on each other at startup anyway.
		_Instance = null;

		var obj = Instantiate( _InstanceInBundle, position, rotation, parent );
		Reorder( obj );
		obj.RegisterInstance();
		return obj;
	}

	/// <summary>
	/// Moves object to before any other sibling with lesser priority. Assumes children of same parent are sorted in
	/// ascending order already.
	/// </summary>
	private static void Reorder( T obj ) {
		var myTransform = obj.transform;
		var myOrder = obj.__SingletonSiblingOrder;

		var siblingIndex = myTransform.GetSiblingIndex();
		var parent = myTransform.parent;

		if( parent != null ) {
			// Below me.
			for( var i = 0; i < siblingIndex; i++ ) {
				var otherChild = parent.GetChild( i );
				if( myOrder < GetSortingPriority( otherChild ) ) {
					myTransform.SetSiblingIndex( i );
					return;
				}
			}
			// Above me.
			for( var i = parent.childCount - 1; i > siblingIndex; i-- ) {
				var otherChild = parent.GetChild( i );
				if( myOrder > GetSortingPriority( otherChild ) ) {
					myTransform.SetSiblingIndex( i );
					return;
				}
			}
		}
	}
	/// <summary>
	/// Children without a singleton component count as order 0.
	/// </summary>
	private static int GetSortingPriority( Transform t ) {
		var singleton = t.GetComponent<CAsyncSingletonBase>();
		if( singleton ) {
			return singleton.__SingletonSiblingOrder;
		}
		return 0;
	}
	#endregion

	#region General API
	/// <summary>
	/// Destroys the object after a delay unless the destruction is cancelled meanwhile.
	/// </summary>
	public async Task DelayedDestroyAsync() {
		m_Logger.Verbose( "DelayedDestroyAsync" );
		// A cancelled source is replaced so a new delayed destroy can run after an earlier one was
		// cancelled.
		if( m_CloseCancellation == null || m_CloseCancellation.IsCancellationRequested ) {
			m_CloseCancellation = new CancellationTokenSource();
		}
		var token = m_CloseCancellation.Token;

		// Fixed 5 second grace period before destroying.
		await Task.Delay( 5000 );
		// this != null uses Unity's overloaded check, which catches an object destroyed during the
		// wait.
		if( this != null && !token.IsCancellationRequested ) {
			m_Logger.Verbose( "Destroying" );
			Destroy( gameObject );
		}
	}
	/// <summary>
	/// Cancels a pending delayed destroy.
	/// </summary>
	public void CancelDelayedDestroy() {
		m_Logger.Verbose( "CancelDelayedDestroy, has token to cancel?: {HasToken}", m_CloseCancellation != null );
		if( m_CloseCancellation != null ) {
			m_CloseCancellation.Cancel();
		}
	}
	/// <summary>
	/// Sorts the transform to the end of the child list.
	/// </summary>
	/// <returns>Same object for convenience.</returns>
	public T MoveToTop() {
		transform.SetAsLastSibling();
		// Returns the registered instance, which may not be this object.
		return _Instance;
	}
	/// <summary>
	/// Resets the parent of the singleton by looking for game object with name of __SingletonParent in Unity scene, in
	/// order to be able to embed singletons in the hierarchy.
	/// </summary>
	public virtual T ResetSingletonParent() {
		Transform parent;
		if( TryGetParent( __SingletonParent, out parent ) ) {
			// worldPositionStays false keeps the local layout, which suits UI placed under a
			// canvas.
			transform.SetParent( parent, false );
			// Order only needed after setting parent.
			Reorder( InstanceNoCheck );
		}
		return _Instance;
	}
	/// <summary>
	/// Assigns the singleton parent. TryGetParent from the given parent name and parents this object to it,
	/// or doesn't parent it to any object if parenting fails.
	/// </summary>
	/// <returns>Convenience.</returns>
	/// <param name="parentName">Parent name.</param>
	public virtual T AssignSingletonParent( string parentName, bool worldPositionStays, int order = -1 ) {
		Transform parent;
		if( TryGetParent( parentName, out parent ) ) {
			transform.SetParent( parent, worldPositionStays );
		}
		// -1 or any lower value means append as the last sibling.
		if( order > -1 ) {
			transform.SetSiblingIndex( order );
		} else {
			transform.SetAsLastSibling();
		}
		return _Instance;
	}
	#endregion
}
