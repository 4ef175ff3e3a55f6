/*
 * Reports a failed password reset with one of the numeric types below. The type is stored in
 * ErrorCode after the base constructor runs, and the nested Code class gives other names to the
 * same values. LoginImpl uses INVALID_URL for any sign-in error raised while sending the reset.
 */
using System;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session
{
    [Serializable]
    public class PasswordResetException:ErrorCodeException
    {
        public const int GENERAL_ERROR = 0;
        public const int INVALID_URL = 1;
        public const int INVALID_USER= 2;
        public const int SERVER_NOT_CONFIGURED = 3;
        public const int PARSE_ERROR = 4;

        public static class Code
        {
            public const int UNKNOWN = GENERAL_ERROR;
            public const int UNKNOWN_USER = INVALID_USER;
            public const int SERVER_NOT_CONFIGURED_FOR_EMAIL = SERVER_NOT_CONFIGURED;
            public const int UNEXPECTED_RESPONSE = PARSE_ERROR;
        }

        public PasswordResetException(int type, string message) : base(message)
        {
            ErrorCode = type;
        }

        public PasswordResetException(int type, string message, Exception e)
            : base(message,e)
        {
            ErrorCode = type;
        }
    }
}
