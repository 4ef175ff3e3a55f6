/*
 * Message holding IncidentNetId and Name strings, serialized under a DeleteIncidentNetConduit
 * root. Equals compares both strings ordinally, with null equal to null, and the hash folds the
 * same two strings.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{

    [XmlRoot]
    public class DeleteIncidentNetConduit : IMessage, IEpswMarshallable
    {
        public String IncidentNetId { get; set; }


        public String Name { get; set; }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as DeleteIncidentNetConduit;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            return String.Equals(Name, that.Name);
        }

        public override Int32 GetHashCode()
        {
            int result = (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            // Example: IncidentNetId hashing to 4 with a null Name gives 4*31+0 = 124, and both
            // null give 0.
            result = 31 * result + (Name != null ? Name.GetHashCode() : 0);

            return result;
        }

        public override String ToString()
        {
            return "DeleteIncidentNetConduit{incidentNetId='" + IncidentNetId + "', name='" + Name + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.DeleteIncidentNetConduit;
        }
    }
}
