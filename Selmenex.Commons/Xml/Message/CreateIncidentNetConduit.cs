/*
 * Message holding IncidentNetId, Name, Type and Description strings, serialized under a
 * CreateIncidentNetConduit root. Equals compares all four ordinally, with null equal to null.
 * GetHashCode folds the same four properties, so equal messages share a hash.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class CreateIncidentNetConduit : IMessage, IEpswMarshallable
    {
        public String IncidentNetId { get; set; }


        public String Name { get; set; }


        public String Type { get; set; }


        public String Description { get; set; }
        
        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as CreateIncidentNetConduit;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            if (!String.Equals(Name, that.Name)) return false;

            if (!String.Equals(Type, that.Type)) return false;

            return String.Equals(Description, that.Description);
        }

        public override Int32 GetHashCode()
        {
            // The fold starts with Name, unlike Equals, and the order changes only the value. For
            // example, Name hashing to 1, IncidentNetId to 2 and the other two null give
            // ((1*31+2)*31+0)*31+0 = 31713.
            int result = (Name != null ? Name.GetHashCode() : 0);
            result = 31 * result + (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (Type != null ? Type.GetHashCode() : 0);
            result = 31 * result + (Description != null ? Description.GetHashCode() : 0);

            return result;
        }
        
        public override String ToString()
        {
            return "CreateIncidentNetConduit{incidentNetId='" + IncidentNetId + "', name='" + Name + "', type='" + Type + "', description='" + Description + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.CreateIncidentNetConduit;
        }
    }
}
