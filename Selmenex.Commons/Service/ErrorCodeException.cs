/*
 * An exception that carries an integer code beside its message and optional cause, and keeps that
 * code through binary serialization. The serialization constructor reads the code back under the
 * key "ErrorCode", and GetObjectData writes it under the same key after the base fields.
 */
using System;
using System.Runtime.Serialization;

namespace Selmenex.Commons.Service
{
    /// <summary>
    /// A failure that carries a numeric code; each subclass names its own codes.
    /// </summary>
    [Serializable]
    public class ErrorCodeException : ServiceException
    {
        /// <summary>
        /// Stays 0 when one of the constructors without a code is used, and can still be set
        /// afterwards.
        /// </summary>
        public int ErrorCode { get; set; }

        public ErrorCodeException(string message) : base(message)
        {
        }

        public ErrorCodeException(string message, Exception cause) : base(message, cause)
        {
        }

        public ErrorCodeException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodeException(string message, int errorCode, Exception cause) : base(message, cause)
        {
            ErrorCode = errorCode;
        }

        protected ErrorCodeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one GetObjectData writes, or deserialization fails to find
            // the value.
            ErrorCode = info.GetInt32("ErrorCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base fields go in first, so the serialization constructor can restore them
            // before this reads the code.
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", ErrorCode);
        }
    }
}
