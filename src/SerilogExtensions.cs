using System;
using Serilog;

/// <summary>
/// Loggers that are taken from Serilog's Log on first use, so a logger configured after a static field was set is the
/// one used.
/// </summary>
public static class SerilogExtensions {
	public static Lazy<ILogger> ForContext<T>() {
		return new Lazy<ILogger>( () => Log.ForContext<T>() );
	}
	public static void Verbose( this Lazy<ILogger> logger, string messageTemplate, params object[] propertyValues ) {
		logger.Value.Verbose( messageTemplate, propertyValues );
	}
}
