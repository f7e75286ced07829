/*
 * Removes its game object after a set lifetime, optionally hiding it for a delay first. Restart
 * cancels pending timers, then either deactivates the object and schedules a wake-up on the shared
 * CoroutineRunner, or starts the lifetime countdown on this component; wake-up reactivates the
 * object and starts that same countdown. When the countdown ends, the timeout event fires and the
 * object is despawned to its pool, deactivated, or destroyed. Pool spawn and despawn messages
 * restart and cancel the timers.
 */
using System.Collections;

using PathologicalGames;
using UnityEngine;

public class CLifetime : MonoBehaviour
{
    /// <summary>
    /// A negative lifetime, the default, means no countdown is ever started, so the object stays
    /// until something else removes it.
    /// </summary>
    [SerializeField]
    public float m_lifetime = -1.0f;
    [SerializeField]
    public float m_delay = 0.0f;
    [SerializeField]
	public bool m_IgnoreTimeScale;
    [SerializeField]
    public bool m_OnlyDisable = false;

    [SerializeField]
    private SpawnPool m_Pool = null;

    public UnityEngine.Events.UnityEvent EVENT_Timeout;

    private Coroutine DestroyCoroutine = null;
    private Coroutine WakeUpCoroutine = null;

    private void Start()
    {
        if (!IsInvoking())
            Restart();
    }
    public void OnSpawned( SpawnPool pool )
    {
        // A pool that does not list this transform as spawned is ignored, and the previous pool
        // and settings are left untouched.
        if (( pool != null ) && ( !pool.IsSpawned( this.transform )))
            return;

        m_Pool = pool;
        m_OnlyDisable = true;

        Restart();
    }
    void CancelDestroy()
    {
        if ( DestroyCoroutine != null )
            StopCoroutine( DestroyCoroutine );
        // The wake-up runs on the runner, since this object is inactive during the delay.
        if ( WakeUpCoroutine != null )
            CoroutineRunner.Instance.StopCoroutine( WakeUpCoroutine );
    }
    public void OnDespawned( SpawnPool pool )
    {
        CancelDestroy();
    }

    public void Restart()
    {
        CancelDestroy();

        // Example: a delay of 2 and a lifetime of 5 keep the object hidden for 2 seconds, then
        // visible for 5, so it is removed 7 seconds after Restart.
        if ( m_delay > 0.0f )
        {
            gameObject.SetActive( false );
            WakeUpCoroutine = CoroutineRunner.Instance.StartCoroutine( COWakeUp( m_delay ) );
            return;
        }

        DelayedDestroy();
    }
    public bool LifetimeSet()
    {
        return m_lifetime >= 0.0f;
    }
    private void DelayedDestroy()
    {
        if ( LifetimeSet() && gameObject.activeSelf )
            DestroyCoroutine = StartCoroutine( CODestroy( m_lifetime ) );
    }

    protected void _DisableDestroy()
    {
        if( EVENT_Timeout != null )
            EVENT_Timeout.Invoke();

        // Despawning to the pool comes first; the other branches run only when no pool reports
        // this object as spawned.
        if(( m_Pool != null ) && (m_Pool.IsSpawned( this.transform ) ))
            m_Pool.Despawn( this.transform );
        else if( m_OnlyDisable )
            gameObject.SetActive( false );
        else
            Destroy( gameObject );
    }

    void WakeUp()
    {
        gameObject.SetActive( true );
        DelayedDestroy();
    }

    IEnumerator CODestroy( float lifetime )
    {
        if (!m_IgnoreTimeScale)
        {
            yield return new WaitForSeconds( lifetime );
        }
        else
        {
            yield return new WaitForSecondsRealtime( lifetime );
        }

        _DisableDestroy();
    }
	
    IEnumerator COWakeUp( float delay )
    {
        if (!m_IgnoreTimeScale)
        {
            yield return new WaitForSeconds( delay );
        }
        else
        {
            yield return new WaitForSecondsRealtime( delay );
        }

        WakeUp();
    }
	
}
