using System;


namespace Selmenex.Util
{
    /// <summary>
    /// Used to instantiate the default centralized log.
    /// </summary>
    public static class LogFactory
    {
        /// <summary>
        /// Left unset, this is LogType.File, because File is the zero member of LogType.
        /// </summary>
        public static LogType CreateType { get; set; }

        /// <summary>
        /// Create the given log type for the given context.
        /// </summary>
        /// <param name="context">Display context.</param>
        /// <param name="type">Type of log to create.</param>
        public static Log Create(string context, LogType type)
        {
            // Any value outside the three defined LogType members, such as a cast integer, throws
            // instead of silently picking a log.
            switch (type)
            {
                case LogType.Event: return new LogEventLog(context);
                case LogType.File: return new LogFile(context);
                case LogType.Trace: return new LogTrace(context);
                default: throw new InvalidOperationException(string.Format("Unsupported log type '{0}'.", type));
            }
        }
    }
}
