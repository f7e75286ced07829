/*
 * Gives each MonoBehaviour type T one static instance, registered in Awake and cleared in
 * OnDestroy. Instance logs an error when nothing is registered, while InstanceNoCheck returns the
 * field silently. A second object of the same type is rejected with an error unless its class
 * carries AllowDuplicates, which keeps the first or, with newestWins, lets the newest take over.
 */
using System;

using UnityEngine;

public abstract class CSingleton : MonoBehaviour
{
    protected CSingleton() {}

    public class AllowDuplicatesAttribute : Attribute
    {
        public readonly bool m_NewestWins;
        public AllowDuplicatesAttribute( bool newestWins=false )
        {
            m_NewestWins = newestWins;
        }
    }
}

public class CSingleton<T> : CSingleton where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                Debug.LogError("Singleton instance of type " + typeof(T) + " does not exist! "
                    +"Add object to scene or Managers.prefab, or wait until Start() so it can initialize. Or if " + typeof(T) + " implements Awake, it must call base.Awake().");
            }

            return _instance;
        }
    }

    public static T InstanceNoCheck
    {
        get
        {
            return _instance;
        }
    }

    protected Serilog.ILogger m_Logger;  // use typed instance, don't use Debug

    protected void Awake()
    {
        m_Logger = Serilog.Log.ForContext<T>();
        m_Logger.Verbose( "Awake" );

        // Without the attribute the duplicate keeps running but is never returned by Instance.
        if((_instance != null) && (_instance != this))
        {
            var allowingDuplicatesAttributes = GetType().GetCustomAttributes(typeof(AllowDuplicatesAttribute), false) as AllowDuplicatesAttribute[];
            if (allowingDuplicatesAttributes.Length == 0)
            {
                m_Logger.Error("More than one singleton in scene! Do you need to set the [AllowDuplicates] attribute? type="+typeof(T), this);
                return;
            }
            if( allowingDuplicatesAttributes[0].m_NewestWins )
            {
                _instance = this as T;
            }
        }
        else
            _instance = this as T;
    }
    protected virtual void OnEnable()
    {
        m_Logger.Verbose( "OnEnable" );
    }
    protected virtual void OnDisable()
    {
        m_Logger.Verbose( "OnDisable" );
    }
    protected void OnDestroy()
    {
        // Only the registered object clears the slot, so destroying a rejected duplicate leaves
        // the real instance in place.
        if((_instance == null) || (_instance == this))
            _instance = null;
    }

    /// <summary>
    /// Each closed type CSingleton&lt;T&gt; has its own copy of this static field.
    /// </summary>
    protected static T _instance;
}
