/*
 * An error-code exception for a failed TIM reply, keeping the server's text in Message2 next to
 * the numeric code.
 */
using System;
using System.Runtime.Serialization;

namespace Selmenex.Commons.Http
{
    [Serializable]
    public class TimFailure : Service.ErrorCodeException
    {
        /// <summary>
        /// Another name for the base ErrorCode; reads and writes go straight through to it.
        /// </summary>
        public int TimFailureCode
        {
            get
            {
                return ErrorCode;
            }
            set
            {
                ErrorCode = value;
            }
        }

        public string Message2 { get; set; }

        public TimFailure(string message, int timFailureCode, string errorMessage)
            : base(message, timFailureCode)
        {
            Message2 = errorMessage;
        }

        protected TimFailure(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one GetObjectData writes, or Message2 is lost when the
            // exception is deserialized.
            Message2 = info.GetString("Message2");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Message2", Message2);
        }
    }
}
