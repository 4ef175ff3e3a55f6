/*
 * Writes log entries to the local machine's Application event log under a fixed source name.
 * WriteImpl retries failed writes and falls back to Trace output, converting levels through
 * mapType, which LogFile also uses for its own fallback. After Dispose releases the EventLog,
 * writes throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Threading;


namespace Selmenex.Util
{
    /// <summary>
    /// Windows Application Event Log implementation of Log.
    /// </summary>
    internal class LogEventLog : Log
    {
        private EventLog log;

        internal LogEventLog(string ctx) : base(ctx)
        {
            log = new EventLog("Application", ".", "Selmenex Client");
        }

        /// <summary>
        /// Dispose of the underlying event log.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                log.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// Overridden to write to the Application Event Log of the local machine.
        /// </summary>
        protected override void WriteImpl( LogLevel level, string message )
        {
            if (disposed) throw new ObjectDisposedException("LogEventLog", disposedMsg);

            int retries = 10;

            // Up to 10 attempts, 20 ms apart; an ObjectDisposedException is not caught and
            // propagates at once.
            while ( true )
            {
                try
                {
                    log.WriteEntry( message, mapType(level) );
                    // A successful write leaves retries above zero, so the Trace fallback below is
                    // skipped.
                    break;
                }
                catch ( Exception ex ) when ( !( ex is ObjectDisposedException ) )
                {
                    Thread.Sleep(20);
                    if ( --retries <= 0 ) break;
                }
            }

            // Only reached with zero after the tenth failed attempt.
            if ( retries == 0 )
            {
                System.Diagnostics.Trace.WriteLine( "Selmenex.Commons was unable to write to the event log. The entry that failed will follow." );
                System.Diagnostics.Trace.WriteLine( level + ": " + message );
                System.Diagnostics.Trace.WriteLine( string.Empty );
            }
        }

        // convert the log level to its corresponding Windows Event Log type
        internal static EventLogEntryType mapType( LogLevel level )
        {
            switch ( level )
            {
                case LogLevel.Debug:
                case LogLevel.Info:
                    return EventLogEntryType.Information;

                case LogLevel.Warning:
                    return EventLogEntryType.Warning;

                case LogLevel.Error:
                case LogLevel.Fatal:
                    return EventLogEntryType.Error; 
            }

            // Trace and combined flag values, such as Warning|Error (0x18), match no case and are
            // written as Information.
            return EventLogEntryType.Information;
        }
    }
}
