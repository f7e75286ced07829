/*
 * Tests the asynchronous singletons. A prefab named by an asset-spec attribute is fetched from a
 * bundle, instantiated under a named parent at a slot set by its sibling order, and cached as the
 * instance. The static constructor registers the bundle prefabs once for the whole class. Scene
 * builds a fresh canvas and spinner before each test, and EngineTest.Finish pumps frames until
 * each task ends. Later tests check failure without a spec, delayed destruction, the
 * CreateInstance overloads and direct asset loads.
 */
using System;
using UnityEngine;
using Xunit;

public class AsyncSingletonTests : EngineTest {
	[SingletonAssetSpec( m_AssetBundle = "windows", m_AssetName = "Window" )]
	public class Window : CAsyncSingleton< Window > {}
	[SingletonAssetSpec( m_AssetBundle = "windows", m_AssetName = "Popup" )]
	public class Popup : CAsyncSingleton< Popup > {}
	[SingletonAssetSpec( m_AssetBundle = "windows", m_AssetName = "Stray" )]
	public class Stray : CAsyncSingleton< Stray > {}
	public class Unspecified : CAsyncSingleton< Unspecified > {}
	public class Ordered : CAsyncSingletonBase {}

	/// <summary>
	/// Kept so the tests can check that LoadAsync and GetAssetAsync hand back this exact prefab.
	/// </summary>
	private static readonly GameObject s_WindowPrefab = UnityHost.Prefab( "Window", bundle: "windows" );
	/// <summary>
	/// Runs once for the class, so every test shares these bundle prefabs. Window gets sibling
	/// order 1, Popup keeps its component's own value, and Stray's private parent name is set to
	/// one that no scene here contains.
	/// </summary>
	static AsyncSingletonTests() {
		s_WindowPrefab.AddComponent< Window >().__SingletonSiblingOrder = 1;
		UnityHost.Prefab( "Popup", bundle: "windows" ).AddComponent< Popup >();
		UnityHost.SetField( UnityHost.Prefab( "Stray", bundle: "windows" ).AddComponent< Stray >(), "__SingletonParent", "Nowhere" );
	}

	private Transform m_Canvas;
	private GameObject m_Spinner;

	/// <summary>The main thread, and a canvas holding an order 0 child and an order 5 singleton, beside a spinner.</summary>
	private void Scene() {
		UnityHost.EnterMainThread();
		UnityHost.LoadScene( () => {
			m_Canvas = new GameObject( "Middle Canvas" ).transform;
			Child( m_Canvas.gameObject, "Plain" );
			// Plain counts as order 0 and this child is order 5, so a Window at order 1 must land
			// between them, at sibling index 1.
			Child( m_Canvas.gameObject, "Ordered" ).AddComponent< Ordered >().__SingletonSiblingOrder = 5;
			m_Spinner = new GameObject( "Spinner" ).AddComponent< CLoadingSpinnerGraphic >().gameObject;
		} );
	}

	[Fact]
	public void OpenAsyncInstantiatesThePrefabUnderItsParentWithTheSpinnerShownMeanwhile() {
		Scene();
		// Not finished yet, so the spinner is checked while the load is still pending.
		var opening = Window.OpenAsync();
		Assert.True( m_Spinner.activeSelf );
		var window = Finish( opening );
		Assert.False( m_Spinner.activeSelf );
		Assert.Equal( "Window(Clone)", window.name );
		// The Window prefab's parent field is not set here, yet the test expects the instance
		// under the "Middle Canvas" object that Scene builds.
		Assert.Same( m_Canvas, window.transform.parent );
		Assert.Equal( 1, window.transform.GetSiblingIndex() );
		Assert.True( window.gameObject.activeInHierarchy );
		Assert.Same( window, Window.InstanceNoCheck );
		// A second open returns the cached instance instead of making another.
		Assert.Same( window, Finish( Window.OpenAsync() ) );
	}

	[Fact]
	public void OpenAsyncFailsWithoutAssetSpecAndLeavesASingletonWithoutItsParentAtTheRoot() {
		Scene();
		// Unspecified has no SingletonAssetSpec, so the task fails, and the message names the
		// nested type in its runtime form, with "+".
		var failure = Assert.Throws< Exception >( () => Finish( Unspecified.OpenAsync() ) );
		Assert.Contains( "AsyncSingletonTests+Unspecified", failure.Message );
		// Stray's parent name matches nothing, so the miss is logged and the instance stays at the
		// scene root, still active.
		var stray = Finish( Stray.OpenAsync() );
		Assert.Null( stray.transform.parent );
		Assert.True( stray.gameObject.activeInHierarchy );
		Assert.Contains( "is specified as Nowhere but can't be found", Log );
	}

	[Fact]
	public void DelayedDestroyWaitsFiveSecondsUnlessCancelledOrEnabledMeanwhile() {
		Scene();
		var window = Finish( Window.OpenAsync() );
		var popup = Finish( Popup.OpenAsync() );
		// Cancelled right after it starts, this task still ends, and the window must survive it.
		var cancelled = window.DelayedDestroyAsync();
		window.CancelDelayedDestroy();
		var reenabled = popup.DelayedDestroyAsync();
		// Turning the popup off and on while its destroy is pending is expected to stop that
		// destroy as well.
		popup.gameObject.SetActive( false );
		popup.gameObject.SetActive( true );
		Finish( cancelled );
		Finish( reenabled );
		// Destroy takes effect at the end of a frame, so a frame runs before the objects are
		// tested.
		UnityHost.RunFrame();
		// Unity's bool conversion is false for a destroyed object, so this checks that the window
		// still exists.
		Assert.True( window );
		Assert.True( popup );

		Finish( window.DelayedDestroyAsync() );
		UnityHost.RunFrame();
		Assert.False( window );
		// The destroyed instance no longer counts, so opening again builds a new one.
		var reopened = Finish( Window.OpenAsync() );
		Assert.True( reopened );
		Assert.NotSame( window, reopened );
	}

	[Fact]
	public void CreateInstanceOverloadsAndParentingPlaceTheSingleton() {
		Scene();
		// LoadAsync yields the Window component on the registered prefab without instantiating it.
		var prefab = Finish( Window.LoadAsync() );
		Assert.Same( s_WindowPrefab, prefab.gameObject );
		var box = new GameObject( "Box" ).transform;
		box.localPosition = new Vector3( 10, 0, 0 );
		var turn = new Quaternion( 0, 1, 0, 0 );

		Assert.Same( m_Canvas, prefab.CreateInstance().transform.parent );
		var inBox = prefab.CreateInstance( box );
		Assert.Same( box, inBox.transform.parent );
		// The instance keeps the prefab's zero local position, so under the box at x 10 its world
		// position is (10, 0, 0).
		Assert.Equal( new Vector3( 10, 0, 0 ), inBox.transform.position );
		var stays = prefab.CreateInstance( box, true );
		// With the second argument true the world position is kept instead, so the instance stays
		// at the origin inside the box.
		Assert.Equal( new Vector3( 0, 0, 0 ), stays.transform.position );
		var placed = prefab.CreateInstance( new Vector3( 1, 2, 3 ), turn );
		Assert.Same( m_Canvas, placed.transform.parent );
		Assert.Equal( new Vector3( 1, 2, 3 ), placed.transform.position );
		Assert.Equal( turn, placed.transform.rotation );
		var boxed = prefab.CreateInstance( new Vector3( 1, 2, 3 ), turn, box );
		Assert.Same( box, boxed.transform.parent );
		Assert.Equal( new Vector3( 1, 2, 3 ), boxed.transform.position );

		// The box now holds inBox, stays and boxed, so moving to the top makes inBox the last of
		// three, index 2.
		inBox.MoveToTop();
		Assert.Equal( 2, inBox.transform.GetSiblingIndex() );
		inBox.ResetSingletonParent();
		Assert.Same( m_Canvas, inBox.transform.parent );
		// The trailing 0 puts it first among the canvas children; the call below, without that
		// argument, puts stays last.
		boxed.AssignSingletonParent( "Middle Canvas", false, 0 );
		Assert.Same( m_Canvas, boxed.transform.parent );
		Assert.Equal( 0, boxed.transform.GetSiblingIndex() );
		stays.AssignSingletonParent( "Middle Canvas", false );
		Assert.Equal( m_Canvas.childCount - 1, stays.transform.GetSiblingIndex() );
	}

	[Fact]
	public void AssetSpecKeepsItsNamesAndLoadsThatAssetFromThatBundle() {
		UnityHost.EnterMainThread();
		// The spec keeps both names as given. Loading by them returns the registered prefab, or
		// its Window component when that type is asked for.
		var spec = new CSingleAssetSpec( "windows", "Window" );
		Assert.Equal( "windows", spec.m_BundleName );
		Assert.Equal( "Window", spec.m_AssetName );
		Assert.Same( s_WindowPrefab, Finish( CAssetSpec.GetAssetAsync< GameObject >( spec.m_BundleName, spec.m_AssetName ) ) );
		Assert.Same( s_WindowPrefab.GetComponent< Window >(), Finish( CAssetSpec.GetAssetAsync< Window >( "windows", "Window" ) ) );
		Assert.DoesNotContain( "Error", Log );
	}
}
