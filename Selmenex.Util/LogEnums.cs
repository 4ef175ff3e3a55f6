using System;


namespace Selmenex.Util
{
    /// <summary>
    /// Standard log levels. 
    /// </summary>
    [Flags] 
    public enum LogLevel
    {
        Trace       = 0x01,
        Debug       = 0x02,
        Info        = 0x04,
        Warning     = 0x08,
        Error       = 0x10,
        Fatal       = 0x20
    }

    /// <summary>
    /// Used to determin the <see cref="LogFactory"/> default log type.
    /// </summary>
    public enum LogType 
    {
        File = 0,
        Event,
        Trace 
    }
}
