using System;
using System.IO;
using Serilog;
using UnityEngine;

///
/// <summary>
/// Works out the path of the log file and rotates older log files.
/// </summary>
///
[Obsolete]
public static class CLog
{
    // Static constructors

    static CLog()
    {
        InitAndRotateLogs( true );
    }

    // Rotation
    // Once the current log exceeds 10MB it's moved aside, and only the last two older logs are preserved.

    //
    //  Fields
    //
    public static string    s_LogPath;

    //
    //  Private Members
    //
    static void InitAndRotateLogs( bool useDebugPath )
    {
        // {0} is filled with nothing for the current log, then 1 and 2 for older ones.
        string logRoot = Application.persistentDataPath + "/Log{0}.txt";
        string newLogPath = string.Format( logRoot, "" );

        int maxLogSize = 10; // Activate file moving if log exceeds MB

        try
        {
            FileInfo f = new FileInfo( newLogPath );
            // Rotates only when the current log exceeds 10 MB (10485760 bytes).
            if ( f.Exists && f.Length > ( maxLogSize * 1024 * 1024 ) )
            {
                // Calculate old log name
                string oldLogPath = string.Format( logRoot, 1 );

                // Rotate old logs
                if ( File.Exists( oldLogPath ) )
                {
                    // Log2 is dropped and Log1 shifted to Log2 before the current log becomes
                    // Log1, so at most two older logs remain.
                    string oldLogPath2 = string.Format( logRoot, 2 );

                    if ( File.Exists( oldLogPath2 ) )
                        File.Delete( oldLogPath2 );
                    File.Move( oldLogPath, oldLogPath2 );
                }

                // Rename current log as old
                f.MoveTo( oldLogPath );
            }

            // Use the current log file
            s_LogPath = newLogPath;
        }
        catch ( UnauthorizedAccessException ) when ( useDebugPath )
        {
            InitAndRotateLogs( false );
        }
    }
}
