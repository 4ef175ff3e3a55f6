/*
 * Endpoint failure exception carrying an int code plus an optional message and cause, each
 * forwarded to ErrorCodeException.
 */
using System;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session {
    [Serializable]
    public class EndpointException : ErrorCodeException {
        public EndpointException(string message, int code) : base(message, code){
        }

        public EndpointException(string message, Exception cause, int code) :
                base(message, code, cause) {
        }

        /// <summary>
        /// The message is null here, so the cause and code carry the failure.
        /// </summary>
        public EndpointException(Exception cause, int code) : base(null, code, cause) {
        }
    }
}
