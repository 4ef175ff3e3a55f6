/*
 * The base exception type, with message, message-and-cause and cause-only constructors, plus the
 * serialization constructor that subclasses such as ErrorCodeException chain to.
 */
using System;
using System.Runtime.Serialization;

namespace Selmenex.Commons.Service
{
    /// <summary>
    /// Base of every failure the library reports.
    /// </summary>
    [Serializable]
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }

        public ServiceException(string message, Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        /// The message passed on is null, so Message falls back to Exception's default text for the
        /// type.
        /// </summary>
        public ServiceException(Exception cause) : base(null, cause)
        {
        }

        protected ServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
