using UnityEngine;

/// <summary>
/// Lets Instance be used from another object's Awake before this one has run its own Awake.
/// </summary>
public class CSingletonImmediatelyAvailable<T> : CSingleton<T> where T : CSingletonImmediatelyAvailable<T>
{
	//=============================================================================================
	// A version of singleton that can immediately create the singleton non-destructively from 
	// another Awake if it doesn't exist yet. This may not work well with sub sub classes.
	//=============================================================================================
	protected void Awake()
	{
        m_Logger = Serilog.Log.ForContext<T>();
        // Does not call base.Awake, so duplicates are silently ignored.
        if (_instance == null)
		{
			_instance = (T)this;
            
            // Can't use Awake because it won't get called since it's already in Awake.
            Init();
		}
	}

    protected virtual void Init()
    {
	}

    public static new T Instance
    {
        get
        {
            // Only init if it doesn't already exist.
            if (_instance == null)
            {
                // Finds an object already in the scene; if there is none, that is reported and
                // null returned.
                T singleton = GameObject.FindObjectOfType<T>();
                if (singleton == null)
                    return CSingleton<T>.Instance;

                // Call Awake manually since we're in here
                singleton.Awake();
            }

            return _instance;
        }
    }
}
