using System.Diagnostics;


namespace Selmenex.Util
{
    /// <summary>
    /// Trace implementation of Log.
    /// </summary>
    internal class LogTrace : Log
    {
        internal LogTrace( string ctx ) : base(ctx) {}
 
        /// <summary>
        /// Overridden to write to Trace output.
        /// </summary>
        protected override void WriteImpl( LogLevel level, string message )
        {
            if (disposed) throw new System.ObjectDisposedException("LogTrace", disposedMsg);

            // Debug messages are dropped here, but Trace-level messages are still written.
            if ( level != LogLevel.Debug )
            {
                System.Diagnostics.Trace.WriteLine( string.Format( "{0}: {1}", level, message ) );
                System.Diagnostics.Trace.WriteLine( string.Empty );
            }
        }
    }
}
