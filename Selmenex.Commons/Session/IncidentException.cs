/*
 * Incident-call failure exception with an int code, an optional message and an optional cause;
 * EType names the known codes.
 */
using System;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session {
    [Serializable]
    public class IncidentException : ErrorCodeException {
        /// <summary>
        /// Codes of a failed incident call; IncidentManagerImpl passes the same numbers directly.
        /// </summary>
        public static class EType {
            /// <summary>
            /// The values are not consecutive, and the constructors accept any int, so a code
            /// without a name here can still be thrown.
            /// </summary>
            public const int INVALID_INCIDENT = 2;
            public const int INVALID_ENDPOINT = 3;
            public const int NO_CONNECTION = 4;
            public const int INVALID_DATA = 12;
            public const int INVALID_CONDUIT = 13;
            public const int INVALID_TYPE = 14;
            public const int NULLREFERENCE = 15;
            public const int CONFIGURATION_EXCEPTION = 16;
        }

        public IncidentException(string message, int code) : base(message, code) {
        }

        public IncidentException(string message, Exception cause, int code) :
                base(message, code, cause) {
        }

        /// <summary>
        /// Null message: the cause and code alone describe the failure.
        /// </summary>
        public IncidentException(Exception cause, int code) : base(null, code, cause) {
        }
    }
}
