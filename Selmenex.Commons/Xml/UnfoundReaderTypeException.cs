/*
 * Marks an element name with no reader; readMessage catches it to report and skip that element
 * instead of aborting the parse.
 */
using System;

namespace Selmenex.Commons.Xml
{
    [Serializable]
    public class UnfoundReaderTypeException : Exception
    {
        public UnfoundReaderTypeException(string message)
            : base(message)
        {
        }

        public UnfoundReaderTypeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
