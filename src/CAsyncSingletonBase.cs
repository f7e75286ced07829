using UnityEngine;

/// <summary>
/// Only needed because can't add base class to generic class (CAsyncSingleton)'s base class (MonoBehaviour), so adding
/// to a common base and then adding that to CAsyncSingleton.
/// </summary>
public abstract class CAsyncSingletonBase : MonoBehaviour {
	#region Serialized Fields
	/// <summary>Determines the order of this object from parents above.</summary>
	[SerializeField]
	public int __SingletonSiblingOrder = 0;
	/// <summary>
	/// Singletons can be embedded in a specific canvas, and this variable specifies such parent canvas. The purpose of
	/// embedding is to allow easier prefab creation along with other non-singleton components (e.g. button children can
	/// have their own singletons embedded as well).
	/// </summary>
	[SerializeField]
	protected string __SingletonParent= "Middle Canvas";
	#endregion
}
