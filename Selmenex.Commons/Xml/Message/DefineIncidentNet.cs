/*
 * Incident re-typed as a DefineIncidentNet message. Equality requires the other object to be a
 * DefineIncidentNet and to pass Incident's Equals. The hash adds a fixed message-type hash to
 * Incident's hash.
 */
using Selmenex.Commons.Data;
using System;

namespace Selmenex.Commons.Xml.Message
{
    public class DefineIncidentNet : Incident, IMessage
    {
        public override Int32 GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override Boolean Equals(Object o)
        {
            return o as DefineIncidentNet != null && base.Equals(o);
        }

        public override String ToString()
        {
            return "DefineIncidentNet{" + base.ToString() + "}";
        }

        public MessageType getMessageType()
        {
            return MessageType.DefineIncidentNet;
        }
    }
}
