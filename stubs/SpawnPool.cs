// Replacement for the third-party pool PathologicalGames.SpawnPool, written from this project's calls; not its code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames {
	/// <summary>Keeps the instances it made under itself and reuses despawned ones of the same prefab.</summary>
	public class SpawnPool : MonoBehaviour {
		private readonly Dictionary< Transform, Transform > m_PrefabOf = new Dictionary< Transform, Transform >();
		private readonly HashSet< Transform > m_Spawned = new HashSet< Transform >();

		public Transform Spawn( Transform prefab ) {
			var instance = m_PrefabOf.FirstOrDefault( pair => pair.Value == prefab && !m_Spawned.Contains( pair.Key ) ).Key;
			if( instance == null ) {
				instance = Instantiate( prefab, transform );
				m_PrefabOf[ instance ] = prefab;
			}
			m_Spawned.Add( instance );
			instance.gameObject.SetActive( true );
			Tell( instance, "OnSpawned" );
			return instance;
		}
		public bool IsSpawned( Transform instance ) {
			return m_Spawned.Contains( instance );
		}
		public void Despawn( Transform instance ) {
			m_Spawned.Remove( instance );
			instance.gameObject.SetActive( false );
			Tell( instance, "OnDespawned" );
		}
		private void Tell( Transform instance, string message ) {
			foreach( var behaviour in instance.GetComponents< MonoBehaviour >() ) {
				Engine.Send( behaviour, message, this );
			}
		}
	}
}
