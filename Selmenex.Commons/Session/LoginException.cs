/*
 * Reports a failed sign-in with an integer error type and, when the connection server sent one,
 * its parsed LoginErrorResponse. The type is passed to ErrorCodeException, while ServerError is
 * held here. ServerError is written to and read back from serialization data under the key
 * "ServerError", so it survives serialization. The nested Code and LoginError classes give other
 * names to the same numeric constants.
 */
using System;
using System.Runtime.Serialization;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session
{
    [Serializable]
    public class LoginException : ErrorCodeException
    {
        /// <summary>
        /// The constructors that take no serverError leave ServerError null.
        /// </summary>
        public LoginException(int aType, String message,  LoginErrorResponse serverError):base(message,aType)
        {
            ServerError = serverError;
        }

        public LoginException(int aType, string message, LoginErrorResponse serverError, Exception cause):base(message,aType,cause)
        {
            ServerError = serverError;
        }

        public LoginException(int aType, string message)
            : base(message, aType)
        {
        }

        public LoginException(int aType, string message, Exception cause)
            : base(message, aType, cause)
        {
        }

        protected LoginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value that GetObjectData stored under the same key, so the two keys must
            // stay in step.
            ServerError = (LoginErrorResponse) info.GetValue("ServerError", typeof (LoginErrorResponse));

        }

        /// <summary>
        /// Callers compare the error type against these values; the nested classes below only alias
        /// them.
        /// </summary>
        public const int INVALID_URL = 1;
        public const int REALM_MISSING = 3;
        public const int GENERAL_ERROR = 0;
        public const int UNAUTHORIZED = 4;
        public const int USER_NAME_IN_USE = 5;
        public const int UNREADABLE_RESPONSE = 6;
        public const int RESPONSE_MISSING = 7;
        public const int COOKIE_MANAGER_INVALID = 8;
        public const int CREDENTIALS_INVALID = 9;
        public const int MODES_INVALID = 10;
        public const int LOGIN_PROCESS_FAILURE = 11;
        public const int SERVER_FATAL_ERROR = 12;
        public const int BAD_REQUEST = 13;

        /// <summary>
        /// Codes of a failed sign-in, by what the connection server answered.
        /// </summary>
        public static class Code
        {
            public const int UNKNOWN = GENERAL_ERROR;
            public const int BASIC_AUTHORIZATION = UNAUTHORIZED;
            /// <summary>
            /// NO_MODES and INCORRECT_MODE both equal MODES_INVALID (10), so the two cases cannot
            /// be told apart by value.
            /// </summary>
            public const int NO_MODES = MODES_INVALID;
            public const int INCORRECT_MODE = MODES_INVALID;
            public const int NO_SERVER = INVALID_URL;
            /// <summary>
            /// Qualified with LoginException because this alias has the same name as the outer
            /// constant.
            /// </summary>
            public const int BAD_REQUEST = LoginException.BAD_REQUEST;
        }

        /// <summary>
        /// Codes of a connection server answer that could not be read.
        /// </summary>
        public static class LoginError
        {
            public const int ERROR_PARSE = UNREADABLE_RESPONSE;
            public const int ERROR_JSON = RESPONSE_MISSING;
        }

        public LoginErrorResponse ServerError { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, then ServerError, which the formatter can store
            // because LoginErrorResponse is marked Serializable.
            base.GetObjectData(info, context);
            info.AddValue("ServerError", ServerError);
        }
    }
}
