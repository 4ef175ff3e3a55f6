/*
 * Message holding IncidentNetId, Conduit and Control strings, which XmlSerializer maps as child
 * elements under a ConduitAssociateControl root. Equals compares the three ordinally and
 * null-safely. GetHashCode folds them in the same order with a factor of 31, counting null as 0.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class ConduitAssociateControl : IMessage, IEpswMarshallable
    {
        public String IncidentNetId { get; set; }


        public String Conduit { get; set; }


        public String Control { get; set; }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as ConduitAssociateControl;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            if (!String.Equals(Conduit, that.Conduit)) return false;

            return String.Equals(Control, that.Control);
        }

        public override Int32 GetHashCode()
        {
            int result = (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            // Example: with IncidentNetId null, Conduit hashing to 2 and Control to 3, the result
            // is (0*31+2)*31+3 = 65.
            result = 31 * result + (Conduit != null ? Conduit.GetHashCode() : 0);
            result = 31 * result + (Control != null ? Control.GetHashCode() : 0);

            return result;
        }

        public override String ToString()
        {
            return "ConduitAssociateControl{IncidentNetId='" + IncidentNetId + "', Conduit='" + Conduit + "', Control='" + Control + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.ConduitAssociateControl;
        }
    }
}
