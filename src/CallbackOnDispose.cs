using System;
using System.Threading;

/// <summary>
/// Runs its callback on the first Dispose only, so a guard disposed early inside its using is not counted twice.
/// </summary>
public class CallbackOnDispose : IDisposable {
	private Action m_Callback;

	public CallbackOnDispose( Action callback ) {
		m_Callback = callback;
	}
	public void Dispose() {
		var callback = Interlocked.Exchange( ref m_Callback, null );
		if( callback != null ) {
			callback();
		}
	}
}
