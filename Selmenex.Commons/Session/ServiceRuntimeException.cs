/*
 * Defines a serializable exception that holds only a message and, optionally, the exception that
 * caused it.
 */
using System;

namespace Selmenex.Commons.Session
{
    [Serializable]
    public class ServiceRuntimeException : Exception
    {
        public ServiceRuntimeException(string message, Exception inner) : base(message, inner)
        {
        }
        public ServiceRuntimeException(string message) : base(message)
        {
        }
    }
}
