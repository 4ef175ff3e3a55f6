/*
 * Message carrying four strings plus an optional BaseFile in Object. BaseFile lists its concrete
 * subclasses with XmlInclude, so XmlSerializer can write and read any of them in this property.
 * The file's own equality and hash feed into this message's equality and hash.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class ConduitDatagram : IMessage, IEpswMarshallable
    {
        public String IncidentNetId { get; set; }


        public String SourceEndpointId { get; set; }


        public String Conduit { get; set; }


        public String Datagram { get; set; }


        /// <summary>
        /// Typed as the abstract BaseFile. The serializer records the concrete subclass so that the
        /// right type is created when the message is read back.
        /// </summary>
        public BaseFile Object { get; set; }

        public override String ToString()
        {
            return "ConduitDatagram{IncidentNetId='" + IncidentNetId + "', SourceEndpointId='" + SourceEndpointId + "', Conduit='" + Conduit + "', Datagram='" + Datagram + "', Object= " + Object + "'}";
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as ConduitDatagram;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            if (!String.Equals(SourceEndpointId, that.SourceEndpointId)) return false;

            if (!String.Equals(Conduit, that.Conduit)) return false;

            if (!String.Equals(Datagram, that.Datagram)) return false;

            // A null Object equals only a null Object. Otherwise BaseFile.Equals decides, and it
            // accepts any subclass with matching fields.
            return Object != null ? Object.Equals(that.Object) : that.Object == null;
        }

        public override Int32 GetHashCode()
        {
            int result = (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (SourceEndpointId != null ? SourceEndpointId.GetHashCode() : 0);
            result = 31 * result + (Conduit != null ? Conduit.GetHashCode() : 0);
            result = 31 * result + (Datagram != null ? Datagram.GetHashCode() : 0);
            result = 31 * result + (Object != null ? Object.GetHashCode() : 0);

            return result;
        }

        public MessageType getMessageType()
        {
            return MessageType.ConduitDatagram;
        }
    }
}
