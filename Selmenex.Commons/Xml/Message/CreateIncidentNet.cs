/*
 * Incident sent as a CreateIncidentNet message, serialized under its own root.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{

    [XmlRoot]
    public class CreateIncidentNet : Incident, IMessage, IEpswMarshallable
    {
        public override Int32 GetHashCode()
        {
            // The message type's hash is the same for every instance, so this hash differs from
            // the Incident hash only by a constant.
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            // The cast fails for a plain Incident or any other type, so those objects always
            // compare unequal.
            CreateIncidentNet that = o as CreateIncidentNet;
            // Every Incident field counts; the id, which the hash uses, through base.Equals.
            return that != null && base.Equals(o) && Agency == that.Agency && EndpointName == that.EndpointName &&
                IncidentNetName == that.IncidentNetName && Secure == that.Secure && Location == that.Location &&
                Member == that.Member && ConduitXml == that.ConduitXml && Talkgroup == that.Talkgroup &&
                Type == that.Type && Creator == that.Creator;
        }

        public override String ToString()
        {
            return "CreateIncidentNet{" + base.ToString() + "}";
        }

        public MessageType getMessageType()
        {
            return MessageType.CreateIncidentNet;
        }
    }
}
