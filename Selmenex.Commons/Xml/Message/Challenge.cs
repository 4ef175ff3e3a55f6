/*
 * Message carrying one Nonce string. Equality is ordinal string equality on it, with two null
 * nonces equal. The hash is the nonce's own hash, or 0 when it is null.
 */
using System;

namespace Selmenex.Commons.Xml.Message
{
    public class Challenge : IMessage
    {
        public string Nonce { get; set; }

        public override String ToString()
        {
            return "Challenge{nonce='" + Nonce + "'}";
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var challenge = o as Challenge;

            if (challenge == null) return false;

            return String.Equals(Nonce, challenge.Nonce);
        }

        public override Int32 GetHashCode()
        {
            return Nonce != null ? Nonce.GetHashCode() : 0;
        }

        public MessageType getMessageType()
        {
            return MessageType.Challenge;
        }
    }
}
