/*
 * Abstract logger base class. The level methods all pass through Write, which checks a static
 * level mask shared by every instance. Write then formats the UTC time, level, context, message
 * and any exception into one entry and hands it to the subclass's WriteImpl. EnableLevels changes
 * the mask for the whole process. LogTrace instances get formats without the level column.
 */
using System;
using System.Reflection;

namespace Selmenex.Util {

    public abstract class Log: IDisposable {

        protected bool disposed = false;
           
        /// <summary>
        /// Trace and Debug stay off until EnableLevels turns them on.
        /// </summary>
        protected static LogLevel enabledLevels = LogLevel.Info | LogLevel.Warning | LogLevel.Error | LogLevel.Fatal;

        protected string Context;

        protected const string disposedMsg = "This Log object has been disposed.";

        /// <summary>
        /// Dotted 24-hour time with milliseconds, then the level left-aligned in eight characters,
        /// a tab, the context, and the message on the next line.
        /// </summary>
        const string template = "{0:HH.mm.ss.fff}\t{1,-8}{2}\r\n{3}";
        const string etemplate = "{0:HH.mm.ss.fff}\t{1,-8}{2}\r\n{3}\r\n{4}";
        const string ttemplate = "{0:HH.mm.ss.fff}\t{1}\r\n{2}";
        const string tetemplate = "{0:HH.mm.ss.fff}\t{1}\r\n{2}\r\n{3}";

        protected abstract void WriteImpl(LogLevel level, String message);

        /// <summary>
        /// The executing assembly's name is prefixed, so assembly "X" with context "Db" gives "X,
        /// Db". An empty context leaves just "X".
        /// </summary>
        public Log(string context) {
            Context = context;
            string assemblyName = null;
            try {
                assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            } catch {
                assemblyName = "Selmenex.Log";
            }
            if (String.IsNullOrEmpty(assemblyName)) {
                Context = context;
            } else if (String.IsNullOrEmpty(context)) {
                Context = assemblyName;
            } else {
                Context = assemblyName + ", " + context;
            }
        }

        public void Write(LogLevel level, String message, Exception e = null) {
            if (IsLevelEnabled(level)) {
                if (e == null) {
                    // A LogTrace entry has no level column.
                    if (this is LogTrace) WriteImpl(level, String.Format(ttemplate, DateTime.UtcNow, Context, message));
                    else WriteImpl(level, String.Format(template, DateTime.UtcNow, level, Context, message));
                } else {
                    if (this is LogTrace) WriteImpl(level, String.Format(tetemplate, DateTime.UtcNow, Context, message, e));
                    else WriteImpl(level, String.Format(etemplate, DateTime.UtcNow, level, Context, message, e));
                }
            }
        }

        public void Trace(String message, Exception e = null) {
            Write(LogLevel.Trace, message, e);
        }

        public void Debug(String message, Exception e = null) {
            Write(LogLevel.Debug, message, e);
        }

        public void Info(String message, Exception e = null) {
            Write(LogLevel.Info, message, e);
        }

        public void Warning(String message, Exception e = null) {
            Write(LogLevel.Warning, message, e);
        }

        public void Error(String message, Exception e = null) {
            Write(LogLevel.Error, message, e);
        }

        public void Fatal(String message, Exception e = null) {
            Write(LogLevel.Fatal, message, e);
        }

        /// <summary>
        /// HasFlag is true only when every bit of level is set in the mask.
        /// </summary>
        public static bool IsLevelEnabled(LogLevel level) {
            return enabledLevels.HasFlag(level);
        }

        public bool IsDebugEnabled {
            get { return IsLevelEnabled(LogLevel.Debug); }
        }

        public static void EnableLevels(LogLevel levels, bool enabled) {
            if (enabled) {
                enabledLevels |= levels;
            } else {
                // Clears just the given bits and leaves the other levels as they were.
                enabledLevels &= ~levels;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool managed) {
            if (managed) {
                // The flag is set only when called with managed true, as Dispose() does.
                this.disposed = true;
            }
        }
    }
}
