using UnityEngine;

[ExecuteInEditMode]
public class CEnsureLayerIs : MonoBehaviour {
	[SerializeField]
	private string m_Layer = "Default";
	private int m_LayerInt = -1;

	void Update() {
		// -1 doubles as "not resolved yet", so an unknown layer name is looked up again every
		// frame and no layer is set meanwhile.
		if( m_LayerInt == -1 ) {
			m_LayerInt = LayerMask.NameToLayer( m_Layer );
		}
		// Only the root's layer is compared; a child changed on its own is fixed only when the
		// root's layer is also wrong.
		if( m_LayerInt != -1 && gameObject.layer != m_LayerInt ) {
			SetLayerRecursively( transform );
		}
	}
	// A layer name changed in the inspector is looked up again.
	void OnValidate() {
		m_LayerInt = -1;
	}
	private void SetLayerRecursively( Transform t ) {
		t.gameObject.layer = m_LayerInt;
		foreach( Transform cT in t ) {
			SetLayerRecursively( cT );
		}
	}
}
