/*
 * Mirrors ConduitAssociateControl, with the same IncidentNetId, Conduit and Control strings under
 * its own XmlRoot and message type. Equals uses the string == operator, which performs the same
 * ordinal, null-safe comparison as String.Equals, so it agrees with the 31-based hash.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class ConduitDisassociateControl : IMessage, IEpswMarshallable
    {
        public String IncidentNetId { get; set; }


        public String Conduit { get; set; }


        public String Control { get; set; }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as ConduitDisassociateControl;

            if (that == null) return false;

            // Two nulls compare equal here, but a null does not equal an empty string.
            if (IncidentNetId != that.IncidentNetId) return false;

            if (Conduit != that.Conduit) return false;

            return Control == that.Control;
        }

        public override Int32 GetHashCode()
        {
            int result = (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (Conduit != null ? Conduit.GetHashCode() : 0);
            result = 31 * result + (Control != null ? Control.GetHashCode() : 0);

            return result;
        }

        public override String ToString()
        {
            return "ConduitDisassociateControl{IncidentNetId='" + IncidentNetId + "', Conduit='" + Conduit + "', Control='" + Control + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.ConduitDisassociateControl;
        }
    }
}
