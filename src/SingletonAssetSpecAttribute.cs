/// <summary>
/// Names the asset bundle and asset from which a CAsyncSingleton is loaded.
/// </summary>
public class SingletonAssetSpecAttribute : System.Attribute {
	/// <summary>
	/// Both values are passed to CAssetSpec.GetAssetAsync; read without inheritance.
	/// </summary>
	public string m_AssetBundle;
	public string m_AssetName;
}
