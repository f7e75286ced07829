using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using UnityEngine;
using Xunit;

// One engine, one scene: tests run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>Each test starts in a new scene of a player on this machine, with the engine's and Serilog's lines in Log.</summary>
public abstract class EngineTest {
	private readonly StringWriter m_Output = new StringWriter();
	protected string Log { get { return m_Output.ToString(); } }

	static EngineTest() {
		Serilog.Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
	}
	protected EngineTest() {
		Console.SetOut( m_Output );
		UnityHost.SetPlatform( RuntimePlatform.LinuxPlayer );
		UnityHost.LoadScene();
	}

	/// <summary>Frames of a tenth of a second, for that long.</summary>
	protected static void Run( float seconds ) {
		for( float t = 0.05f; t < seconds; t += 0.1f ) {
			UnityHost.RunFrame( 0.1f );
		}
	}
	/// <summary>Frames until the task ends, for 10 s at most; then its result, or its exception.</summary>
	protected static T Finish< T >( Task< T > task ) {
		Finish( (Task)task );
		return task.GetAwaiter().GetResult();
	}
	protected static void Finish( Task task ) {
		var clock = Stopwatch.StartNew();
		while( !task.IsCompleted && clock.Elapsed.TotalSeconds < 10 ) {
			UnityHost.RunFrame();
			Thread.Sleep( 1 );
		}
		task.GetAwaiter().GetResult();
	}
	protected static GameObject Child( GameObject parent, string name ) {
		var child = new GameObject( name );
		child.transform.SetParent( parent.transform, false );
		return child;
	}
}
