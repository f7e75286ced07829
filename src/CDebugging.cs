using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Linq;
using UnityEngine;

/// <summary>
/// Debugging utilities.
/// </summary>
public static class CDebugging {
	/// <summary>
	/// Never cleared, so each distinct warning prints once per session and the set keeps every one.
	/// </summary>
	private static HashSet<string> m_sMessages = new HashSet<string>();

	/// <summary>
	/// Prints a warning message to UnityEngine.Debug only if message doesn't already exist.
	/// </summary>
	/// <param name="warning">Message to print to debugger.</param>
	/// <param name="context">Gameobjector script that caused this.</param>
	public static void DebugWarningOnce( string warning, Object context ) {
		if( !m_sMessages.Contains( warning ) ) {
			m_sMessages.Add( warning );
			UnityEngine.Debug.LogWarning( warning, context );
		}
	}

	/// <summary>
	/// Returns name of function it is called from.
	/// </summary>
	public static string FunctionName() {
		// Frame 1 is the caller; inlining can change which frame that is.
		var frame = new StackTrace().GetFrame( 1 );
		var method = frame.GetMethod();
		return method.ToString();
	}

	public static string PrettyPrint( object o ) {
		return o != null ? o.ToString() : "null";
	}
	public static string PrettyPrint< T >( HashSet< T > hash ) {
		var sb = new StringBuilder( "{" );
		bool first = true;
		foreach( T item in hash ) {
			if( first ) {
				sb.Append( PrettyPrint( item ) );
				first = false;
			} else {
				sb.Append ( ", " + PrettyPrint( item ) );
			}
		}
		sb.Append( "}" );

		return sb.ToString();
	}
	public static string PrettyPrint< T >( IList< T > array ) {
		if( array == null ) {
			return "null";
		}

		var sb = new StringBuilder( "[" );
		if( array.Count > 0 ) {
			sb.Append( PrettyPrint( array[ 0 ] ) );
		}
		for( int i = 1; i < array.Count; i++ ) {
			sb.Append( ", " + PrettyPrint( array[ i ] ) );
		}
		sb.Append( "]" );

		return sb.ToString();
	}
	public static string PrettyPrint< T, U >( IDictionary< T, U > dict ) {
		if( dict == null ) {
			return "Dictionary:null";
		}

		var sb = new StringBuilder( "{\n" );
		foreach( var kvp in dict ) {
			sb.AppendLine( "\t" + PrettyPrint( kvp.Key ) + ": " + PrettyPrint( kvp.Value ) + "," );
		}
		sb.Append( "}" );

		return sb.ToString();
	}
	public static string PrettyPrint< T, U >( System.Tuple< T, U > pair ) {
		// Items are printed with their own ToString; the pair itself must not be null.
		return "<" + pair.Item1 + ", " + pair.Item2 + ">";
	}
	public static string PrettyPrint< T, U, V >( System.Tuple< T, U, V > tuple ) {
		return "<" + tuple.Item1 + ", " + tuple.Item2 + ", " + tuple.Item3 + ">";
	}

	/// <summary>
	/// Calls a public Validate method on every MonoBehaviour of the target and, recursively, of its children.
	/// </summary>
	public static void Validate( GameObject target, HashSet< GameObject > childrenToExclude ) {
		foreach( MonoBehaviour monoBehaviour in target.GetComponents< MonoBehaviour >() ) {
			// Picks up only a public method named Validate taking no arguments.
			MethodInfo mi = monoBehaviour.GetType().GetMethod( "Validate", System.Type.EmptyTypes );
			if( mi != null ) {
				mi.Invoke( monoBehaviour, new object[ 0 ] );
			}
		}

		foreach( Transform child in target.transform ) {
			var childGo = child.gameObject;
			// childrenToExclude must not be null; an excluded child's whole subtree is skipped.
			if( childrenToExclude.Contains( childGo ) ) {
				continue;
			}
			Validate( childGo, childrenToExclude );
		}
	}
}
