/*
 * Status message with the same three strings as the associate and disassociate requests:
 * IncidentNetId, Conduit and Control. It carries no XML attributes of its own. Equals matches all
 * three ordinally, with null equal to null. GetHashCode folds them in that order, so statuses that
 * are equal field for field always share a hash.
 */
using System;

namespace Selmenex.Commons.Xml.Message
{
    public class ConduitControlAssociationStatus : IMessage
    {
        public String IncidentNetId { get; set; }

        public String Conduit { get; set; }

        public String Control { get; set; }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as ConduitControlAssociationStatus;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            if (!String.Equals(Conduit, that.Conduit)) return false;

            return String.Equals(Control, that.Control);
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
            return "ConduitControlAssociationStatus{IncidentNetId='" + IncidentNetId + "', Conduit='" + Conduit + "', Control='" + Control + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.ConduitControlAssociationStatus;
        }
    }
}
