/*
 * Logs messages to the Unity console, timing each against the previous call through one shared
 * static timestamp; LogWarning goes through Log with warn set.
 */
using System;
using UnityEngine;

public static class CBenchmark {
	private static DateTime m_PrevTime = DateTime.MinValue;

	public static void Log( string msg, UnityEngine.Object context = null, bool warn = false ) {
		var now = DateTime.UtcNow;
		// Add time if not first log.
		if( m_PrevTime != DateTime.MinValue ) {
			// For calls at 10.0 s and 12.5 s, the second message gets 2.5 appended.
			msg += "\nSeconds since last benchmark log: " + (now - m_PrevTime).TotalSeconds;
		}
		// Set
		m_PrevTime = now;

		if( warn ) {
			Debug.LogWarning( msg, context );
		} else {
			Debug.Log( msg, context );
		}
	}
	public static void LogWarning( string msg, UnityEngine.Object context = null ) {
		Log( msg, context, true );
	}
}
