using Selmenex.Commons.Service;
using System;

namespace Selmenex.Commons.Session
{
    [Serializable]
    public class SessionException : ErrorCodeException
    {
        public SessionException(string message, int type) : base(message, type)
        {

        }

        /// <summary>
        /// This base call takes no code, so ErrorCode is assigned afterwards.
        /// </summary>
        public SessionException(string message, Exception cause, int type) : base(message, cause)
        {
            ErrorCode = type;
        }

        /// <summary>
        /// No message is passed; only cause and code describe the failure.
        /// </summary>
        public SessionException(Exception cause, int type) : base(null, cause)
        {
            ErrorCode = type;
        }
    }
}
