/*
 * Defines a session exception that pairs a message or cause with one of the integer codes in
 * ExceptionType, kept in the inherited ErrorCode. The constructor taking a message and a code
 * hands the code to the base constructor, while those taking a cause assign ErrorCode after the
 * base call.
 */
using Selmenex.Commons.Service;
using System;

namespace Selmenex.Commons.Session
{
    [Serializable]
    public class SessionException : ErrorCodeException
    {
        /// <summary>
        /// Codes of a failed talkgroup call.
        /// </summary>
        public static class ExceptionType
        {
            public const int ADHOC_TALKGROUP = 0;
            public const int DB = 1;
            public const int INVALID_ADHOC = 2;
            public const int INVALID_ENDPOINT = 3;
            public const int INVALID_NAME = 4;
            public const int INVALID_ROLE = 5;
            public const int NO_SESSION = 6;
            public const int UNKNOWN_INCIDENT = 7;
        }

        /// <summary>
        /// No code is set here, so ErrorCode keeps whatever the base constructor leaves.
        /// </summary>
        public SessionException(string message, Exception cause) : base(message, cause)
        {
        }

        public SessionException(string message, int type) : base(message, type)
        {

        }

        public SessionException(string message, Exception cause, int type) : base(message, cause)
        {
            ErrorCode = type;
        }

        /// <summary>
        /// A null message goes to the base, so only the cause and the code are supplied.
        /// </summary>
        public SessionException(Exception cause, int type) : base(null, cause)
        {
            ErrorCode = type;
        }
    }
}
