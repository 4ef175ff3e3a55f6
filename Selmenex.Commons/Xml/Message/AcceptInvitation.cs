/*
 * Message pairing an EndpointId with an IncidentNetId, serialized by XmlSerializer as those two
 * child elements under an AcceptInvitation root. Equals and GetHashCode both use exactly these two
 * strings. Equals compares them ordinally, with null equal to null, so equal messages always hash
 * alike.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot(ElementName = "AcceptInvitation")]
    public class AcceptInvitation : IMessage, IEpswMarshallable
    {
        public AcceptInvitation() { }


        [XmlElement(ElementName = "EndpointId")]
        public String EndpointId { get; set; }


        [XmlElement(ElementName = "IncidentNetId")]
        public String IncidentNetId { get; set; }

        public override String ToString()
        {
            return "AcceptInvitation{endpointId='" + EndpointId + "', incidentNetId='" + IncidentNetId + "'}";
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as AcceptInvitation;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            return String.Equals(EndpointId, that.EndpointId);
        }

        public override Int32 GetHashCode()
        {
            int result = (EndpointId != null ? EndpointId.GetHashCode() : 0);
            // Each null part counts as 0. With EndpointId null and an IncidentNetId hashing to 7,
            // the result is 31*0+7 = 7. Large products wrap around in C#'s default unchecked
            // arithmetic.
            result = 31 * result + (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
        
            return result;
        }
        
        public MessageType getMessageType()
        {
            return MessageType.AcceptInvitation;
        }
    }
}
