using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// Simple script to toggle visibility on/off whenever a busy spinner should be shown.
/// Includes a singleton.
/// </summary>
public class CLoadingSpinnerGraphic : CSingleton<CLoadingSpinnerGraphic>
{
    /// <summary>
    /// Number of live guards; the spinner is shown while it is above zero.
    /// </summary>
    private int m_ActiveCount;

    private void AddActiveCount()
    {
        if (Interlocked.Increment(ref m_ActiveCount) > 0 && !gameObject.activeSelf) {
            gameObject.SetActive(true);
        }
    }

    private void RemoveActiveCount()
    {
        // Hides only on the transition to zero, so nested guards keep it visible until the last is
        // disposed.
        if (Interlocked.Decrement(ref m_ActiveCount) == 0 && gameObject.activeSelf) {
            gameObject.SetActive(false);
        }

        // A negative count means a guard was disposed more than it was taken.
        if (m_ActiveCount < 0) {
            Debug.LogError("Spinner graphic count is less than zero: "+m_ActiveCount);
        }
    }

    /// <summary>
    /// Increment the active blocker count (making the blocker display if not already).
    /// 
    /// If you must discard early there's no "remove" function you
    /// should just discard the guard earlier i.e.
    /// 
    /// <code>
    /// {
    ///   using (var guard = shower.ShowGuard())
    ///   {
    ///     DoThings();
    ///     guard.Dispose();
    ///   }
    /// }
    /// </code>
    /// </summary>
    /// <param name="callerFile">This is set automatically unless you're in an unusual situation. If set they'll
    /// be reported to the console log in diagnostics. It should definitely be a <see cref="string"/>
    /// though.</param>
    public IDisposable ShowGuard([CallerFilePath] string callerFile = "")
    {
        // The guard is built before the increment, so disposing it is what balances this call.
        CallbackOnDispose guard = new CallbackOnDispose(() =>
        {
            m_Logger.Verbose( "Will dispose guard, current count is {ActiveCount}. Caller: {File}", m_ActiveCount, callerFile );
            RemoveActiveCount();
        });

        m_Logger.Verbose("Will get guard, current count is {ActiveCount}. Caller: {File}", m_ActiveCount, callerFile);

        AddActiveCount();

        return guard;
    }

    void Awake()
    {
        base.Awake();
        // Starts hidden until the first guard; this runs after base.Awake so the instance is
        // registered.
        gameObject.SetActive(false);
    }
}
