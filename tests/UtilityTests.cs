/*
 * Tests the static helpers: project constants, debug logging and pretty printing, subtree
 * validation, English lists and plurals, and StringBuilder extensions. It also covers the
 * benchmark and rotating logs and the counting and expiring locks. Most tests call a helper and
 * compare its return value or the captured Log. The constants and file-log tests instead depend on
 * static initialisation, which runs once per loaded assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class UtilityTests : EngineTest {
	/// <summary>
	/// CDebugging.Validate is expected to call Validate on this component, and the count records
	/// each visit.
	/// </summary>
	public class Checked : MonoBehaviour {
		public int m_Checks;
		public void Validate() { m_Checks++; }
	}

	[Fact]
	public void ConstantsReadTheProjectsLayersAndOnAndroidTheFilesFolder() {
		// These values come from the project's layer setup; each mask has one bit per layer, so
		// layer 9 gives 1 << 9.
		Assert.Equal( 8, CConstants.m_EnemyLayer );
		Assert.Equal( 1 << 9, CConstants.m_GroundLayerMask );
		Assert.Equal( 1 << 12, CConstants.m_PortalLayerMask );
		Assert.Equal( 15, CConstants.m_CitizenLayer );
		// On the Linux player the Android path stays null.
		Assert.Null( CConstants.m_PrivateDataPath_Android );

		// A start on the device: the scripts loaded anew, on the same engine, run their static constructor there.
		UnityHost.SetPlatform( RuntimePlatform.Android );
		// Static fields are set once per load, so after switching to Android the scripts are
		// loaded again in a collectible context, and the field is read by reflection from that
		// copy.
		var scripts = new AssemblyLoadContext( "device", true ).LoadFromAssemblyPath( typeof( CConstants ).Assembly.Location );
		var path = (string)scripts.GetType( "CConstants" ).GetField( nameof( CConstants.m_PrivateDataPath_Android ) ).GetValue( null );
		Assert.True( Directory.Exists( path ) );
		Assert.Equal( "files", Path.GetFileName( path ) );
	}

	[Fact]
	public void DebuggingWarnsOnceNamesTheCallerAndPrettyPrints() {
		CDebugging.DebugWarningOnce( "Careful", null );
		// The repeated warning is logged only once.
		CDebugging.DebugWarningOnce( "Careful", null );
		Assert.Single( Regex.Matches( Log, "Warning: Careful" ) );
		// FunctionName is expected to report the method that called it.
		Assert.Contains( nameof( DebuggingWarnsOnceNamesTheCallerAndPrettyPrints ), CDebugging.FunctionName() );
		Assert.Equal( "null", CDebugging.PrettyPrint( (object)null ) );
		// Sets use braces, and lists use square brackets with null written out. Dictionaries put
		// one tab-indented entry per line with a trailing comma, and tuples use angle brackets.
		Assert.Equal( "{a, b}", CDebugging.PrettyPrint( new HashSet< string > { "a", "b" } ) );
		Assert.Equal( "[null, a, null]", CDebugging.PrettyPrint( new List< string > { null, "a", null } ) );
		Assert.Equal( "{\n\ta: 1,\n}", CDebugging.PrettyPrint( new Dictionary< string, int > { { "a", 1 } } ) );
		Assert.Equal( "<a, 1>", CDebugging.PrettyPrint( Tuple.Create( "a", 1 ) ) );
		Assert.Equal( "<a, 1, b>", CDebugging.PrettyPrint( Tuple.Create( "a", 1, "b" ) ) );
	}

	[Fact]
	public void ValidateReachesEveryDescendantButExcludedSubtrees() {
		var root = new GameObject( "Root" );
		var child = Child( root, "Child" );
		var excluded = Child( root, "Excluded" );
		var checks = new[] { root, child, Child( child, "Grandchild" ), excluded, Child( excluded, "Hidden" ) }
			.Select( go => go.AddComponent< Checked >() ).ToArray();
		CDebugging.Validate( root, new HashSet< GameObject > { excluded } );
		// Root, Child and Grandchild are visited once each; Excluded and its child Hidden are not
		// visited at all.
		Assert.Equal( new[] { 1, 1, 1, 0, 0 }, checks.Select( c => c.m_Checks ) );
	}

	[Fact]
	public void LinguisticsCombinesWithASerialCommaAndPluralizes() {
		Assert.Equal( "A is", CLinguistics.Combine( new[] { "A" }, "and", "is", "are" ) );
		Assert.Equal( "A and B are", CLinguistics.Combine( new[] { "A", "B" }, "and", "is", "are" ) );
		// Three or more items get a serial comma before the conjunction, and one item takes the
		// singular verb.
		Assert.Equal( "A, B, and C are", CLinguistics.Combine( new[] { "A", "B", "C" }, "and", "is", "are" ) );
		Assert.Equal( "1 apple", CLinguistics.Plurality( 1, "apple", "apples" ) );
		// Only 1 is singular; 0 takes the plural.
		Assert.Equal( "0 apples", CLinguistics.Plurality( 0, "apple", "apples" ) );
		Assert.Equal( "2 apples", CLinguistics.Plurality( 2, "apple", "apples" ) );
		Assert.Equal( "apples", CLinguistics.Plurality( 2, "apple", "apples", false ) );
		var sentence = new StringBuilder( "I have " );
		// This overload appends to the given builder.
		CLinguistics.Plurality( 3, "pear", "pears", true, sentence );
		Assert.Equal( "I have 3 pears", sentence.ToString() );
	}

	[Fact]
	public void StringBuilderClearsItsMemoryAndComparesWithAString() {
		var sb = new StringBuilder( new string( 'x', 1000 ) );
		// Clearing with true also drops the 1000-character buffer, leaving .NET's default capacity
		// of 16.
		sb.Clear( true );
		Assert.Equal( 0, sb.Length );
		Assert.Equal( 16, sb.Capacity );
		sb.Append( "abc" );
		Assert.True( sb.EqualsString( "abc" ) );
		Assert.False( sb.EqualsString( "abd" ) );
		// A shorter string and null both compare unequal.
		Assert.False( sb.EqualsString( "ab" ) );
		Assert.False( sb.EqualsString( null ) );
	}

	[Fact]
	public void BenchmarkAddsTheSecondsSinceTheLastLog() {
		CBenchmark.Log( "first" );
		CBenchmark.LogWarning( "second" );
		Assert.Contains( "Log: first" + Environment.NewLine, Log );
		// A warning adds, on a new line, the seconds since the previous benchmark log, while the
		// plain log line ends right after its text.
		Assert.Contains( "Warning: second\nSeconds since last benchmark log: ", Log );
	}

#pragma warning disable CS0612 // CLog is obsolete, and still in use.
	[Fact]
	public void LogRotatesALogOverTenMegabytes() {
		var folder = Application.persistentDataPath;
		using( var big = File.Create( folder + "/Log.txt" ) ) {
			// One byte over 10 MiB, that is 10,485,761 bytes, so the file must be rotated.
			big.SetLength( 10 * 1024 * 1024 + 1 );
		}
		File.WriteAllText( folder + "/Log1.txt", "older" );
		File.WriteAllText( folder + "/Log2.txt", "oldest" );
		// Reading s_LogPath is the only use of CLog here. Afterwards Log.txt has moved to
		// Log1.txt, Log1.txt has moved to Log2.txt, and the old Log2.txt content is gone.
		Assert.Equal( folder + "/Log.txt", CLog.s_LogPath );
		Assert.False( File.Exists( folder + "/Log.txt" ) );
		Assert.Equal( 10 * 1024 * 1024 + 1, new FileInfo( folder + "/Log1.txt" ).Length );
		Assert.Equal( "older", File.ReadAllText( folder + "/Log2.txt" ) );
	}
#pragma warning restore CS0612

	[Fact]
	public void IntLockCountsEachHolderOnce() {
		int count = 0;
		var first = new CIntLock( () => count, value => count = value );
		var second = new CIntLock( () => count, value => count = value );
		first.AcquireLock();
		// A holder that acquires twice still adds one, so two holders give 2, and two releases by
		// the first take off only 1.
		first.AcquireLock();
		second.AcquireLock();
		Assert.Equal( 2, count );
		first.ReleaseLock();
		first.ReleaseLock();
		Assert.Equal( 1, count );
		Assert.False( first.IsLocked() );
		Assert.True( second.IsLocked() );
	}

	[Fact]
	public void ExpiringLockEndsAtGameTimePlusItsDurationAndTheLaterOneIsKept() {
		var shorter = new CExpiringLock( 1 );
		// A 2 s lock ends later than a 1 s lock, so a new lock is returned. Asking with 1 s
		// against the 2 s lock keeps the old one.
		var longer = CExpiringLock.CreateIfNewer( shorter, 2 );
		Assert.NotSame( shorter, longer );
		Assert.Same( longer, CExpiringLock.CreateIfNewer( longer, 1 ) );
		Assert.False( shorter.Expired() );
		// With no locks, nothing is locked.
		Assert.False( CExpiringLock.AnyLocked( new CExpiringLock[ 0 ] ) );
		// After fifteen frames, 1.5 s, the 1 s lock has expired while the 2 s one still holds.
		Run( 1.5f );
		Assert.True( shorter.Expired() );
		Assert.True( CExpiringLock.AnyLocked( new[] { shorter, longer } ) );
		// Expire ends the lock at once.
		longer.Expire();
		Assert.True( longer.Expired() );
		Assert.False( CExpiringLock.AnyLocked( new[] { shorter, longer } ) );
	}
}
