using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{

    /// <summary>
    /// An Incident sent as a create request.
    /// </summary>
    [XmlRoot]
    public class CreateIncidentNet : Incident, IMessage, IEpswMarshallable
    {
        /// <summary>
        /// Adds the enum hash to the Incident hash so it differs from a plain Incident with the
        /// same values.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            return o as CreateIncidentNet != null;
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
