/*
 * Registers as a singleton on Awake, then passes itself to any RootLoadedEvent subscribers.
 */
using UnityEngine;

public class CSceneRoot : CSingleton<CSceneRoot>
{
    public static System.Action<CSceneRoot> RootLoadedEvent;
    protected void Awake()
    {
        base.Awake();

        if (RootLoadedEvent != null)
            RootLoadedEvent( this );
    }
}
