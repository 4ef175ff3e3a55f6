using System;
using System.Diagnostics;
using System.IO;
using System.Threading;


namespace Selmenex.Util
{
    /// <summary>
    /// File implementation of Log.
    /// </summary>
    internal class LogFile : Log
    {
        private string logDir;

        internal LogFile( string ctx ) : base(ctx)
        {
            string docDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            logDir = Path.Combine( docDir, "SelmenexClientLogs" );
            Directory.CreateDirectory(logDir); // make sure it exists
        }

        /// <summary>
        /// Overridden to write the message to a daily log file in the common documents 'SelmenexClientLogs' folder.
        /// </summary>
        protected override void WriteImpl( LogLevel level, string message )
        {
            if (disposed) throw new ObjectDisposedException("LogFile", disposedMsg);

            // In case more than one writer, recover from sharing violations.

            Exception x = null;
            int retries = 10;

            while ( true )
            {
                try
                {
                    // The file is reopened for each message so that no handle is held between
                    // writes and other writers can append.
                    using ( StreamWriter sw = File.AppendText( Path.Combine(logDir, Filename) ) )
                    {
                        sw.WriteLine( message );
                        sw.WriteLine();
                    }
                    return;
                }
                catch ( IOException ex ) // sharing violation
                {
                    Thread.Sleep(60);
                    if ( --retries > 0 ) continue;
                    x = ex;
                }
                catch ( Exception ex ) 
                {
                    x = ex; 
                    // Any other failure skips the retries but still takes the event log fallback
                    // below.
                    retries = 0;
                }

                break;
            }

            if ( 0 == retries )
            {
                // Try to get the problem reported somehow. (We don't want to spin here and throw.)
                // If it worked we'll see two entries in the Event Log as a clue to the user.

                using ( EventLog elog = new EventLog( "Application", ".", "Selmenex Client" ) )
                {
                    string str = "Unable to write to log file. The entry that failed will follow." + Environment.NewLine + x.ToString();

                    elog.WriteEntry( str, EventLogEntryType.Error );
                    elog.WriteEntry( message, LogEventLog.mapType(level) );
                }
            }
        }

        // a simple log file name that changes daily
        private static string Filename
        {
            // Uses UTC, so the file rolls over at UTC midnight rather than local midnight; the
            // name carries a two-digit year, month and day.
            get { return string.Format( "Selmenex.{0:yyMMdd}.log", DateTime.UtcNow ); }
        }
    }
}
