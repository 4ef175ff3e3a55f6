/*
 * Holds one text message tied to an incident: the sending endpoint's id, name and agency, the text
 * and a timestamp, read from a database row by column name. Equality covers all six values, and
 * the hash combines the same six.
 */
using System;
using Selmenex.Commons.Dao;

namespace Selmenex.Commons.Data {
	public class TextMessage
    {
        public TextMessage()
        {
        }

        /// <summary>
        /// Column endpointId fills SourceEndpointId. Unknown columns and NULL values are skipped,
        /// so a missing time_stamp leaves Timestamp at DateTime.MinValue.
        /// </summary>
        public TextMessage(IDatabaseReader set)
        {
			for (int i = 0; i < set.FieldCount; i++)
			{
				if (!set.IsDBNull(i))
				{
				switch (set.GetName(i))
				{
					case "endpointId":
							SourceEndpointId = set.GetString(i);
							break;
						case "endpoint_name":
							SourceEndpointName = set.GetString(i);
							break;
						case "agency":
							SourceAgency = set.GetString(i);
							break;
						case "incident_net_id":
							IncidentNetId = set.GetString(i);
							break;
						case "time_stamp":
							Timestamp = set.GetDateTime(i);
							break;
						case "message":
							Message = set.GetString(i);
							break;
					}
				}
			}
        }

        public string IncidentNetId { get; set; }

        public string SourceEndpointId { get; set; }

        public string SourceEndpointName { get; set; }

        public string SourceAgency { get; set; }

        public string Message { get; set; }

        public DateTime Timestamp { get; set; }

		/// <summary>
		/// The static String.Equals compares ordinally, with null equal only to null. The DateTime
		/// comparison compares ticks and ignores Kind.
		/// </summary>
		public override bool Equals(Object o)
        {
            if (this == o) return true;
            if (!(o is TextMessage)) return false;
            var that = (TextMessage)o;
            if (!String.Equals(SourceEndpointId, that.SourceEndpointId)) return false;
            if (!String.Equals(SourceEndpointName, that.SourceEndpointName)) return false;
            if (!String.Equals(SourceAgency, that.SourceAgency)) return false;
            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;
            if (!String.Equals(Message, that.Message)) return false;
            if (Timestamp != that.Timestamp) return false;
            return true;
        }

		/// <summary>
		/// Uses the same six values as Equals, so equal messages hash alike. Each step multiplies
		/// by 31 and adds the next hash, with null counting as 0, and int overflow wraps in the
		/// default unchecked context.
		/// </summary>
		public override int GetHashCode()
        {
            var result = SourceEndpointId != null ? SourceEndpointId.GetHashCode() : 0;
			result = 31 * result + (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (Message != null ? Message.GetHashCode() : 0);
            result = 31 * result + Timestamp.GetHashCode();
            result = 31 * result + (SourceAgency != null ? SourceAgency.GetHashCode() : 0);
            result = 31 * result + (SourceEndpointName != null ? SourceEndpointName.GetHashCode() : 0);
            return result;
        }

		public override String ToString()
        {
            return "TextMessage{" +
                    "mSourceEndpointId='" + SourceEndpointId + '\'' +
                    ", mSourceEndpointName='" + SourceEndpointName + '\'' +
                    ", mSourceAgency='" + SourceAgency + '\'' +
                    ", mIncidentNetId='" + IncidentNetId + '\'' +
                    ", mMessage='" + Message + '\'' +
                    ", mTimestamp=" + Timestamp +
                    '}';
        }
    }
}
