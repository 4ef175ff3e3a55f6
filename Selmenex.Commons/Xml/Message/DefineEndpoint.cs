/*
 * Endpoint re-typed as a DefineEndpoint message. Equality requires the other object to be a
 * DefineEndpoint and to pass Endpoint's Equals. The hash adds a fixed message-type hash to
 * Endpoint's hash.
 */
using Selmenex.Commons.Data;
using System;

namespace Selmenex.Commons.Xml.Message
{
    public class DefineEndpoint : Endpoint, IMessage
    {
        public override Int32 GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override Boolean Equals(Object o)
        {
            return o as DefineEndpoint != null && base.Equals(o);
        }

        public override String ToString()
        {
            return "DefineEndpoint{" + base.ToString() + "}";
        }

        public MessageType getMessageType()
        {
            return MessageType.DefineEndpoint;
        }
    }
}
