/*
 * Tests the scene scripts by building small hierarchies, running frames and reading back names,
 * activity, layers and the log. Cloning, random instantiation, timed lifetimes, child
 * deactivation, survival across loads, layer setting, GUID checks and the shared coroutine runner
 * each get one or two tests. Private fields are set through UnityHost.SetField right after
 * AddComponent. One RunFrame, or a Run of tenth-second frames, then lets the scripts act. Pooled
 * objects come from a SpawnPool.
 */
using System.Collections;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SceneScriptTests : EngineTest {
	/// <summary>
	/// Returns child names in sibling order, since enumerating a Transform walks its direct
	/// children.
	/// </summary>
	private static string[] Names( Transform parent ) {
		return parent.Cast< Transform >().Select( t => t.name ).ToArray();
	}
	private static CLifetime Lifetime( string name, float lifetime ) {
		var life = new GameObject( name ).AddComponent< CLifetime >();
		life.m_lifetime = lifetime;
		return life;
	}
	/// <summary>
	/// Sets the private id so a test can force two objects onto the same value.
	/// </summary>
	private static CGUID Guid( GameObject go, string id ) {
		var guid = go.AddComponent< CGUID >();
		UnityHost.SetField( guid, "m_Guid", id );
		return guid;
	}

	[Fact]
	public void CloneOrInstantiateCopiesItselfAsSiblingsOnceAndRemovesTheEmptyHolder() {
		Transform shelf = null;
		UnityHost.LoadScene( () => {
			shelf = new GameObject( "Shelf" ).transform;
			// With two copies, both end up under the shelf after one frame, numbered 00 and 01
			// after "(Clone)", and the original Coin is gone.
			UnityHost.SetField( Child( shelf.gameObject, "Coin" ).AddComponent< CCloneOrInstantiate >(), "m_Copies", 2 );
		} );
		UnityHost.RunFrame();
		Assert.Equal( new[] { "Coin(Clone)00", "Coin(Clone)01" }, Names( shelf ) );
	}

	[Fact]
	public void CloneOrInstantiateCopiesAnotherObjectOrAResourceAndKeepsABusyHolder() {
		UnityHost.Prefab( "Crate", resourcePath: "Props/Crate" );
		GameObject holder = null, shelf = null;
		UnityHost.LoadScene( () => {
			var template = new GameObject( "Template" );
			// The template is inactive, so the copy's activity comes only from m_ForceEnable.
			template.SetActive( false );
			holder = new GameObject( "Holder" );
			var cloner = holder.AddComponent< CCloneOrInstantiate >();
			UnityHost.SetField( cloner, "m_CloneInsteadOfThis", template.transform );
			UnityHost.SetField( cloner, "m_ParentAfterInstantiate", "AsChild" );
			UnityHost.SetField( cloner, "m_ForceEnable", true );
			// The copy keeps the name "Template", without the clone suffix.
			UnityHost.SetField( cloner, "m_ForceOriginalNaming", true );
			shelf = new GameObject( "Shelf" );
			var keeper = Child( shelf, "Keeper" );
			var loader = keeper.AddComponent< CCloneOrInstantiate >();
			UnityHost.SetField( loader, "m_OptionalResourcePath", "Props/Crate" );
			UnityHost.SetField( loader, "m_ForceDisable", true );
			// The keeper carries a second component, and the holder receives its copy as a child;
			// the test expects neither to be removed.
			keeper.AddComponent< CGUID >();
		} );
		UnityHost.RunFrame();
		Assert.Equal( new[] { "Template" }, Names( holder.transform ) );
		Assert.True( holder.transform.GetChild( 0 ).gameObject.activeSelf );
		// The resource copy becomes the keeper's next sibling, and m_ForceDisable leaves it
		// inactive.
		Assert.Equal( new[] { "Keeper", "Crate(Clone)00" }, Names( shelf.transform ) );
		Assert.False( shelf.transform.GetChild( 1 ).gameObject.activeSelf );
	}

	[Fact]
	public void InstantiateObjectMakesOneWeightedPrefabActiveAtItsPositionOnStart() {
		var chosen = UnityHost.Prefab( "Chosen" );
		// The prefab is inactive, yet GameObject.Find only sees active objects, so finding the
		// clone shows that it was activated.
		chosen.SetActive( false );
		var prefabs = new CWeightedTransformList();
		// An entry of weight 0 must never be drawn, so the only possible pick is Chosen, whose
		// weight is left as the type sets it.
		prefabs.m_Objects.Add( new CWeightedTransformList.WeightedObject { m_Object = UnityHost.Prefab( "Never" ).transform, m_Weight = 0 } );
		prefabs.m_Objects.Add( new CWeightedTransformList.WeightedObject { m_Object = chosen.transform } );
		UnityHost.LoadScene( () => {
			var spawner = new GameObject( "Spawner" );
			spawner.transform.localPosition = new Vector3( 3, 0, 0 );
			UnityHost.SetField( spawner.AddComponent< CInstantiateObject >(), "m_Prefabs", prefabs );
		} );
		UnityHost.RunFrame();
		// The clone takes the spawner's position, (3, 0, 0).
		Assert.Equal( new Vector3( 3, 0, 0 ), GameObject.Find( "Chosen(Clone)" ).transform.position );
		Assert.Null( GameObject.Find( "Never(Clone)" ) );
	}

	[Fact]
	public void InstantiateRandomTakesAListAndEmptyListsGiveNull() {
		var rock = CInstantiateObject.InstantiateRandom( new[] { UnityHost.Prefab( "Rock" ).transform }, new Vector3( 1, 0, 0 ) );
		Assert.Equal( "Rock(Clone)", rock.name );
		Assert.True( rock.gameObject.activeInHierarchy );
		// An empty array gives null, and so does an empty weighted list.
		Assert.Null( CInstantiateObject.GetRandom( new Transform[ 0 ] ) );
		Assert.Null( CInstantiateObject.InstantiateRandom( new CWeightedTransformList(), new Vector3() ) );
	}

	[Fact]
	public void LifetimeDestroysItsObjectAndFiresTimeout() {
		var life = Lifetime( "Spark", 1 );
		int timeouts = 0;
		life.EVENT_Timeout = new UnityEvent();
		life.EVENT_Timeout.AddListener( () => timeouts++ );
		// Run(0.9) is nine frames of 0.1 s and Run(0.3) three more. A 1 s lifetime must therefore
		// end between 0.9 s and 1.2 s, firing the timeout exactly once.
		Run( 0.9f );
		Assert.True( life );
		Run( 0.3f );
		Assert.False( life );
		Assert.Equal( 1, timeouts );
	}

	[Fact]
	public void LifetimeDisablesWakesAfterItsDelayNeverEndsWhenNegativeAndDespawnsToItsPool() {
		var disabled = Lifetime( "Disabled", 1 );
		disabled.m_OnlyDisable = true;
		var late = Lifetime( "Late", 1 );
		late.m_delay = 1;
		var forever = Lifetime( "Forever", -1 );
		var pool = new GameObject( "Pool" ).AddComponent< SpawnPool >();
		var prefab = UnityHost.Prefab( "Bullet" ).transform;
		prefab.gameObject.AddComponent< CLifetime >().m_lifetime = 1;
		// Both bullets carry the prefab's 1 s lifetime. The second has its CLifetime told it was
		// despawned, which should stop its timer while the pool still counts it as spawned.
		var bullet = pool.Spawn( prefab );
		var cancelled = pool.Spawn( prefab );
		var flarePrefab = UnityHost.Prefab( "Flare" ).transform;
		var flareLife = flarePrefab.gameObject.AddComponent< CLifetime >();
		flareLife.m_lifetime = 1;
		flareLife.m_delay = 1;
		var flare = pool.Spawn( flarePrefab );
		// After one frame, Late is already inactive while it waits out its delay.
		Run( 0.1f );
		Assert.False( late.gameObject.activeSelf );
		cancelled.GetComponent< CLifetime >().OnDespawned( pool );
		// The flare is despawned before its 1 s delay passes, which must keep it from waking.
		pool.Despawn( flare );

		// At 1.3 s the disable-only object exists but is off, and Late has woken. The pooled
		// bullet has gone back to its pool, inactive, instead of being destroyed.
		Run( 1.2f );
		Assert.True( disabled );
		Assert.False( disabled.gameObject.activeSelf );
		Assert.True( late.gameObject.activeSelf );
		Assert.True( bullet );
		Assert.False( pool.IsSpawned( bullet ) );
		Assert.False( bullet.gameObject.activeSelf );
		Assert.True( pool.IsSpawned( cancelled ) );

		// At 2.5 s Late's 1 s delay and 1 s lifetime are both over, while the negative lifetime
		// never ends.
		Run( 1.2f );
		Assert.False( late );
		Assert.True( forever.gameObject.activeSelf );
		Assert.False( flare.gameObject.activeSelf );
	}

	[Fact]
	public void DeactivateChildrenLeavesGrandchildrenAsTheyAre() {
		var parent = new GameObject( "Parent" );
		var child = Child( parent, "Child" );
		var grandchild = Child( child, "Grandchild" );
		// AddComponent runs Awake at once, so the direct child is off. The grandchild's own flag
		// is untouched, although it is now hidden in the hierarchy.
		parent.AddComponent< CDeactivateChildren >();
		Assert.False( child.activeSelf );
		Assert.True( grandchild.activeSelf );
	}

	[Fact]
	public void DontDestroyOnLoadKeepsItsObjectThroughASceneLoad() {
		var kept = new GameObject( "Kept" );
		kept.AddComponent< CDontDestroyOnLoad >();
		var other = new GameObject( "Other" );
		// This frame lets the component run before the scene load that removes Other.
		UnityHost.RunFrame();
		UnityHost.LoadScene();
		Assert.True( kept );
		Assert.False( other );
		// Tests share one engine, so the kept object is destroyed and a frame is run to keep it
		// out of later tests.
		GameObject.Destroy( kept );
		UnityHost.RunFrame();
	}

	[Fact]
	public void EnsureLayerIsSetsTheNamedLayerOnTheObjectAndItsDescendants() {
		var top = new GameObject( "Top" );
		var leaf = Child( Child( top, "Branch" ), "Leaf" );
		UnityHost.SetField( top.AddComponent< CEnsureLayerIs >(), "m_Layer", "Player" );
		UnityHost.RunFrame();
		// The test expects the project's "Player" layer to be index 10, on both ends of the
		// hierarchy.
		Assert.Equal( 10, top.layer );
		Assert.Equal( 10, leaf.layer );
	}

	[Fact]
	public void GuidIsMadeForAnEmptyId() {
		var guid = new GameObject( "Thing" ).AddComponent< CGUID >();
		// An object with no id set gets one that parses as a Guid.
		Assert.True( System.Guid.TryParse( guid.ToString(), out _ ) );
	}

	[Fact]
	public void GuidCollisionsInTheEditorAreFixedInEditModeAndReportedInPlayMode() {
		CGUID first = null, second = null;
		// In edit mode in the editor, the second object with the same id gets a new id and a
		// warning is logged.
		UnityHost.SetPlatform( RuntimePlatform.LinuxPlayer, isEditor: true, isPlaying: false );
		UnityHost.LoadScene( () => {
			first = Guid( new GameObject( "First" ), "same" );
			second = Guid( new GameObject( "Second" ), "same" );
		} );
		Assert.Equal( "same", first.ToString() );
		Assert.NotEqual( "same", second.ToString() );
		Assert.Contains( "Warning: Auto-fixing colliding GUIDs: same", Log );

		// In play mode in the editor, the ids are not changed. An error lists the id and each
		// object's path from the root, joined with "/".
		UnityHost.SetPlatform( RuntimePlatform.LinuxPlayer, isEditor: true, isPlaying: true );
		UnityHost.LoadScene( () => {
			var hall = new GameObject( "Hall" );
			Guid( Child( hall, "Door" ), "twin" );
			Guid( Child( Child( hall, "Room" ), "Window" ), "twin" );
		} );
		Assert.Contains( "Error: Must fix colliding GUIDs: twin", Log );
		Assert.Contains( "Error: Hall/Door\n", Log );
		Assert.Contains( "Error: Hall/Room/Window\n", Log );
	}

	[Fact]
	public void CoroutineRunnerIsOneKeptObjectThatRunsPlainCodesCoroutines() {
		var runner = CoroutineRunner.Instance;
		// The instance outlives the scene load and is the same object afterwards.
		UnityHost.LoadScene();
		Assert.Same( runner, CoroutineRunner.Instance );
		int steps = 0;
		IEnumerator Count() {
			while( true ) {
				steps++;
				yield return null;
			}
		}
		// StartCoroutine runs up to the first yield at once, so one step plus one per frame gives
		// 3 after two frames.
		runner.StartCoroutine( Count() );
		UnityHost.RunFrame();
		UnityHost.RunFrame();
		Assert.Equal( 3, steps );
	}
}
