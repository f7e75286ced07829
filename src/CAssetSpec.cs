using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Names an asset by its asset bundle and its name in that bundle.
/// </summary>
[Serializable]
public class CAssetSpec {
	[SerializeField]
	public string m_BundleName;
	[SerializeField]
	public string m_AssetName;

	/// <summary>
	/// Each bundle is loaded once and kept, since Unity refuses to load the same bundle twice.
	/// </summary>
	private static Dictionary<string, Task<AssetBundle>> s_Bundles = new Dictionary<string, Task<AssetBundle>>();

	public CAssetSpec( string bundleName, string assetName ) {
		m_BundleName = bundleName;
		m_AssetName = assetName;
	}

	/// <summary>Loads the named asset from the named asset bundle.</summary>
	public static async Task<T> GetAssetAsync<T>( string bundleName, string assetName ) where T : UnityEngine.Object {
		Task<AssetBundle> bundle;
		if( !s_Bundles.TryGetValue( bundleName, out bundle ) ) {
			bundle = LoadBundleAsync( bundleName );
			s_Bundles[ bundleName ] = bundle;
		}
		var request = ( await bundle ).LoadAssetAsync<T>( assetName );
		await Completion( request );
		return (T)request.asset;
	}
	private static async Task<AssetBundle> LoadBundleAsync( string bundleName ) {
		var request = AssetBundle.LoadFromFileAsync( Path.Combine( Application.streamingAssetsPath, bundleName ) );
		await Completion( request );
		return request.assetBundle;
	}
	/// <summary>A task that ends when the engine completes the operation.</summary>
	private static Task Completion( AsyncOperation operation ) {
		var done = new TaskCompletionSource<bool>();
		operation.completed += _ => done.SetResult( true );
		return done.Task;
	}
}
