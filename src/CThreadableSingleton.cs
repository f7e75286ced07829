using UnityEngine;

// A version of singleton that can be from other threads. It should be
// used more like a C++ singleton (all access is lazy and there is no
// explicit construction).
// The main difference here is the unity API is not accessible and 
// we can potentially read at bad times.
public class CThreadableSingleton<T> : CSingleton<T> where T : MonoBehaviour
{
    /// <summary>
    /// Sets a plain static flag so Instance can be checked without calling the Unity API.
    /// </summary>
    protected void Awake()
    {
        base.Awake();
        m_sInitialized = true;
    }

    /// <summary>
    /// Uses the flag instead of comparing the object, because Unity object comparison is only
    /// allowed on the main thread.
    /// </summary>
    public new static T Instance
    {
        get
        {
            if( !m_sInitialized )
            {
                Debug.LogError( "Singleton instance of type " + typeof( T ) + " does not exist! "
                    + "Add object to scene or Managers.prefab, or wait until Start() so it can initialize. Or if " + typeof( T ) + " implements Awake, it must call base.Awake()." );
            }

            return InstanceNoCheck;
        }
    }

    /// <summary>
    /// Never reset, so after the instance is destroyed Instance returns null without logging.
    /// </summary>
    private static bool m_sInitialized = false;
};    // end of class CThreadableSingleton
