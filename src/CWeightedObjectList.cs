using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A serializable list of objects with weights, from which one is picked at random in proportion to its weight.
/// </summary>
[Serializable]
public class CWeightedObjectList<T> where T : class {
	[Serializable]
	public class WeightedObject {
		public T m_Object;
		public float m_Weight = 1.0f;
	}

	[SerializeField]
	public List<WeightedObject> m_Objects = new List<WeightedObject>();

	/// <returns>The picked object, or null when no object has a weight above zero.</returns>
	public T GetObject() {
		float total = 0.0f;
		foreach( var o in m_Objects ) {
			total += o.m_Weight;
		}
		// Random.Range over floats may give the total itself, which falls to the last weighted object.
		float pick = UnityEngine.Random.Range( 0.0f, total );
		T last = null;
		foreach( var o in m_Objects ) {
			if( o.m_Weight > 0.0f ) {
				last = o.m_Object;
				if( pick < o.m_Weight ) {
					return last;
				}
				pick -= o.m_Weight;
			}
		}
		return last;
	}
}

[Serializable]
public class CWeightedTransformList : CWeightedObjectList<Transform> {
}
