// The start: does the engine's part for the scripts through the stand-in's host part (stubs/UnityHost.cs), then
// prints what the scripts did beside the engine's own log lines.
using System;
using Serilog;
using UnityEngine;

/// <summary>A game's window, loaded from the "ui" asset bundle when first opened.</summary>
[SingletonAssetSpec( m_AssetBundle = "ui", m_AssetName = "Shop" )]
public class ShopWindow : CAsyncSingleton<ShopWindow> {
}

public static class Program {
	public static void Main() {
		Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Console( outputTemplate: "[{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}" ).CreateLogger();
		UnityHost.EnterMainThread();
		UnityHost.Prefab( "Shop", bundle: "ui" ).AddComponent<ShopWindow>();

		GameObject spark = null;
		UnityHost.LoadScene( () => {
			var canvas = new GameObject( "Middle Canvas" );
			new GameObject( "Spinner" ).AddComponent<CLoadingSpinnerGraphic>().transform.SetParent( canvas.transform, false );
			new GameObject( "Scene Root" ).AddComponent<CSceneRoot>();
			UnityHost.SetField( new GameObject( "Coin" ).AddComponent<CCloneOrInstantiate>(), "m_Copies", 3 );
			spark = new GameObject( "Spark" );
			spark.AddComponent<CLifetime>().m_lifetime = 2.0f;
		} );

		var opening = ShopWindow.OpenAsync();
		Console.WriteLine( "Spinner shown while opening: " + CSingleton<CLoadingSpinnerGraphic>.Instance.gameObject.activeSelf );
		while( !opening.IsCompleted ) {
			UnityHost.RunFrame();
		}
		var shop = opening.Result;
		Console.WriteLine( "Opened " + shop.name + " under " + shop.transform.parent.name + ", spinner shown: "
			+ CSingleton<CLoadingSpinnerGraphic>.Instance.gameObject.activeSelf );
		for( int i = 0; i < 3; i++ ) {
			Console.WriteLine( "Clone: " + GameObject.Find( "Coin(Clone)" + i.ToString( "00" ) ).name );
		}
		Console.WriteLine( "Coin holder left after a frame: " + ( GameObject.Find( "Coin" ) != null ) );

		while( spark && Time.time < 10.0f ) {
			UnityHost.RunFrame( 0.1f );
		}
		Console.WriteLine( string.Format( "Spark's lifetime ended at {0:0.0} s", Time.time ) );
	}
}
