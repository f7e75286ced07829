/*
 * Provides two lock helpers: CIntLock adds or removes one unit on a counter reached only through
 * the given getter and setter, and CExpiringLock holds until a Time.time deadline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CIntLock
{
    public bool IsLocked() { return m_Locked; }
    public CIntLock( Func<int> getLockValueFunction, Action<int> setLockValueFunction, bool strict = false )
    {
        GetLockValue = getLockValueFunction;
        SetLockValue = setLockValueFunction;
        m_Strict = strict;
    }
    public void AcquireLock()
    {
        // Acquiring twice adds only once; for example, two locks on a counter at 0 raise it to 2,
        // and a second release of either does nothing.
        if (m_Locked == false)
        {

            SetLockValue( GetLockValue() + 1 );
            m_Locked = true;
        }
    }
    public void ReleaseLock()
    {
        if (m_Locked == true)
        {

            SetLockValue( GetLockValue() - 1 );
            m_Locked = false;
        }
    }

    bool m_Locked;
    bool m_Strict;
    Func<int> GetLockValue;
    Action<int> SetLockValue;
}

public class CExpiringLock
{
    public CExpiringLock( float duration )
    {
        m_EndTime = Time.time + duration;
    }
    public bool Expired()
    {
        return (m_EndTime <= Time.time);
    }
    public void Expire()
    {
        m_EndTime = 0;
    }

    public static CExpiringLock CreateIfNewer( CExpiringLock priorLock, float duration )
    {
        // Example: at time 8, a prior lock ending at 10 and a duration of 1 give 9, which is not
        // later, so the prior lock is returned unchanged.
        bool newLockEndsLaterThanPriorLock = ((priorLock == null) || (Time.time + duration > priorLock.m_EndTime));
        if (!newLockEndsLaterThanPriorLock)
            return priorLock;
        return new CExpiringLock( duration );
    }
    public static bool AnyLocked( ICollection<CExpiringLock> locks )
    {
        float currentTime = Time.time;

        // An empty collection returns false, and locks ended with Expire, whose end time is 0,
        // never count.
        foreach (CExpiringLock l in locks)
        {
            if (l.m_EndTime > currentTime)
                return true;
        }

        return false;
    }

    private float m_EndTime;
}
