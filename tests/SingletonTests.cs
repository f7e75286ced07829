/*
 * Tests the synchronous singletons: registration in Awake, the duplicate rules chosen by
 * attribute, and access from an earlier Awake. It also covers the threadable and scene-root
 * variants and the loading spinner's guard count. Each nested class is a separate singleton type,
 * so each test works on its own instances.
 */
using UnityEngine;
using Xunit;

public class SingletonTests : EngineTest {
	public class Solo : CSingleton< Solo > {}
	[CSingleton.AllowDuplicates] public class Tolerant : CSingleton< Tolerant > {}
	[CSingleton.AllowDuplicates( true )] public class Newest : CSingleton< Newest > {}
	public class Threaded : CThreadableSingleton< Threaded > {}
	/// <summary>
	/// Counts Init calls so the test can see it ran once.
	/// </summary>
	public class Immediate : CSingletonImmediatelyAvailable< Immediate > {
		public int m_Inits;
		protected override void Init() { m_Inits++; }
	}
	public class EarlyReader : MonoBehaviour {
		public Immediate m_Found;
		/// <summary>
		/// Reads the singleton in its own Awake, before the Immediate object is created in the same
		/// scene.
		/// </summary>
		private void Awake() { m_Found = Immediate.Instance; }
	}

	[Fact]
	public void SingletonRegistersOnAwakeAndOnlyTheRegisteredOneClearsOnDestroy() {
		// Before any instance exists, Instance gives null and logs an error naming the type.
		Assert.Null( Solo.Instance );
		Assert.Contains( "Error: Singleton instance of type SingletonTests+Solo does not exist", Log );
		var first = new GameObject( "First" ).AddComponent< Solo >();
		// The second instance is reported, and the first keeps the slot.
		var second = new GameObject( "Second" ).AddComponent< Solo >();
		Assert.Contains( "More than one singleton", Log );
		Assert.Same( first, Solo.Instance );
		GameObject.Destroy( second.gameObject );
		// Destroy is deferred to the end of the frame, hence the frame before each check.
		UnityHost.RunFrame();
		Assert.Same( first, Solo.Instance );
		GameObject.Destroy( first.gameObject );
		UnityHost.RunFrame();
		// Destroying the registered instance clears the slot.
		Assert.Null( Solo.InstanceNoCheck );
	}

	[Fact]
	public void AllowDuplicatesKeepsTheFirstOrWithNewestWinsTheNewest() {
		// Tolerant keeps A, the first. Newest, with the flag true, ends up with D, the last.
		// Neither logs a duplicate.
		var first = new GameObject( "A" ).AddComponent< Tolerant >();
		new GameObject( "B" ).AddComponent< Tolerant >();
		new GameObject( "C" ).AddComponent< Newest >();
		var newest = new GameObject( "D" ).AddComponent< Newest >();
		Assert.DoesNotContain( "More than one singleton", Log );
		Assert.Same( first, Tolerant.Instance );
		Assert.Same( newest, Newest.Instance );
	}

	[Fact]
	public void ImmediatelyAvailableSingletonIsFoundFromAnEarlierAwakeAndEnablesWithoutError() {
		EarlyReader reader = null;
		Immediate single = null;
		UnityHost.LoadScene( () => {
			reader = new GameObject( "Reader" ).AddComponent< EarlyReader >();
			single = new GameObject( "Single" ).AddComponent< Immediate >();
		} );
		// Reader was made first, yet its Awake already found Single, and Init still ran only once.
		Assert.Same( single, reader.m_Found );
		Assert.Same( single, Immediate.Instance );
		Assert.Equal( 1, single.m_Inits );
		single.gameObject.SetActive( false );
		// Toggling the object off and on must log no error.
		single.gameObject.SetActive( true );
		Assert.DoesNotContain( "Error", Log );
	}

	[Fact]
	public void ThreadableSingletonLogsBeforeAwakeAndGivesTheInstanceAfter() {
		Assert.Null( Threaded.Instance );
		Assert.Contains( "Error: Singleton instance of type SingletonTests+Threaded does not exist", Log );
		var threaded = new GameObject( "Threaded" ).AddComponent< Threaded >();
		Assert.Same( threaded, Threaded.Instance );
	}

	[Fact]
	public void SceneRootAnnouncesItselfOnceRegistered() {
		CSceneRoot announced = null, registered = null;
		System.Action< CSceneRoot > listener = root => {
			announced = root;
			registered = CSceneRoot.Instance;
		};
		// The static event outlives the test, so the listener is removed in finally even when an
		// assertion fails.
		CSceneRoot.RootLoadedEvent += listener;
		try {
			var sceneRoot = new GameObject( "Scene Root" ).AddComponent< CSceneRoot >();
			// When the event fires, Instance already returns the new root.
			Assert.Same( sceneRoot, announced );
			Assert.Same( sceneRoot, registered );
		} finally {
			CSceneRoot.RootLoadedEvent -= listener;
		}
	}

	[Fact]
	public void SpinnerShowsWhileAGuardLivesAndCountsADoubleDisposeOnce() {
		var spinner = new GameObject( "Spinner" ).AddComponent< CLoadingSpinnerGraphic >();
		Assert.False( spinner.gameObject.activeSelf );
		// The two guards nest, and the spinner shows while either of them lives.
		var outer = spinner.ShowGuard();
		var inner = spinner.ShowGuard();
		Assert.True( spinner.gameObject.activeSelf );
		inner.Dispose();
		// The second Dispose of the same guard must not count again, so the spinner stays shown
		// and no "less than zero" message appears.
		inner.Dispose();
		Assert.True( spinner.gameObject.activeSelf );
		outer.Dispose();
		Assert.False( spinner.gameObject.activeSelf );
		Assert.DoesNotContain( "less than zero", Log );
	}
}
