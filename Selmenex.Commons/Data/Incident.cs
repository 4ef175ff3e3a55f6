/*
 * Models an incident net or talkgroup that is loaded from a database row, merged from another
 * Incident, or set through string-parsing setters. Its conduits are kept only as an XML string;
 * the Conduits property parses that string into Conduit objects on every read and rebuilds it on
 * every write, and ToString goes through the same parse. Equality and hashing depend only on
 * IncidentNetId. Under XmlSerializer only IncidentNetName and Secure, written as the element
 * "Secured", are serialized; every other property carries XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Xml.Message;
using System.Linq;

namespace Selmenex.Commons.Data
{
	public class Incident
	{
		public Incident()
		{
		}

		public Incident(Incident inc)
		{
			UpdateCopy(inc, this);
			inc.ConduitXml = ConduitXml;
		}

		[System.Xml.Serialization.XmlIgnore]
        public string IncidentNetId { get; set; } = null;
		
		[System.Xml.Serialization.XmlIgnore]
        public string Agency { get; set; } = null;

		/** @return the name of the endpoint that created the community */
		[System.Xml.Serialization.XmlIgnore]
        public string EndpointName { get; set; } = null;

		/** The display name of the incidentNet, not be confused with the spice conduit.*/
		[System.Xml.Serialization.XmlElement]
        public string IncidentNetName { get; set; } = null;

		[System.Xml.Serialization.XmlElement(ElementName = "Secured")]
        public bool Secure { get; set; } = false;

		[System.Xml.Serialization.XmlIgnore]
		public string Location { get; set; } = null;

		// just an incident net indicator. This is just the net, the conduit is nested within it.
		[System.Xml.Serialization.XmlIgnore]
        public string Member { get; set; } = null;

        /// <summary>
        /// Backing store for ConduitXml and Conduits; fromRecordSet writes it directly from the
        /// 'conduit_xml' column.
        /// </summary>
        private string conduitXml = null;

        /** for conduit tracking, uses Xml item instead for simplicity */
        [System.Xml.Serialization.XmlIgnore]
        public string ConduitXml { get { return conduitXml; } set { conduitXml = value; } }

        /** Convenience function to get the members' sprectrum Conduit(s) */
        [System.Xml.Serialization.XmlIgnore]
        public List<Conduit> Conduits
        {
            get
            {
                // A new list is built on each read, so changes to the returned list are not stored
                // until the list is assigned back through the setter.
                List<Conduit> conds = new List<Conduit>();
                if (!string.IsNullOrEmpty(conduitXml))
                {
                    // XElement.Parse throws on malformed XML; each child of the root element
                    // becomes one Conduit, whatever the root is named.
                    XElement container = XElement.Parse(conduitXml);
                    foreach (XElement conduitExml in container.Elements())
                    {
                        conds.Add(new Conduit(conduitExml));
                    }
                }

                return conds;
            }

            set
            {
                // value must be non-null; an empty list clears the stored XML to null instead of
                // writing an empty container.
                if (value.Count == 0)
                {
                    conduitXml = null;
                    return;
                }

                XElement xml = new XElement("Conduits");
                foreach (Conduit cond in value)
                {
                    xml.Add(cond.ToXml());
                }

                // Written on one line with no indentation whitespace.
                conduitXml = xml.ToString(SaveOptions.DisableFormatting);
            }
        }

		[System.Xml.Serialization.XmlIgnore]
		public bool Talkgroup { get; set; } = false;

        [System.Xml.Serialization.XmlIgnore]
        public EType Type { get; set; } = EType.UNKNOWN;

		[System.Xml.Serialization.XmlIgnore]
		public string Creator { get; set; } = null;

		public enum EType
		{
			UNKNOWN,
			INCIDENT,
			TALKGROUP_ADHOC,
			TALKGROUP_MANAGED 
		} // The 'incident_type' column

		/// <summary>
		/// Accepts member names in any case plus the short forms "adhoc" and "managed":
		/// "Talkgroup_Managed" and "MANAGED" both give TALKGROUP_MANAGED, while null or any other
		/// text gives UNKNOWN.
		/// </summary>
		static internal EType ParseType(string type)
		{
			EType itype = EType.UNKNOWN;
			if (!Enum.TryParse(type, true, out itype))
			{
				if ("adhoc".Equals(type, StringComparison.OrdinalIgnoreCase))
				{
					itype = EType.TALKGROUP_ADHOC;
				}
				else if ("managed".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
					itype = EType.TALKGROUP_MANAGED;
				}
				else
                {
					itype = EType.UNKNOWN;
                }
			}
			return itype;
		}

		public Incident setTalkgroup(string value)
		{
			bool result;
			// Any text that is not a boolean, null included, sets the flag to false rather than
			// leaving it unchanged; the method returns this for chaining.
			bool parsed = bool.TryParse(value, out result);

			if (parsed) 
			{
				Talkgroup = result;
			}
			else
			{
				Talkgroup = false;
			}
			return this;
		}


		/*
		 * This method is use to determine if an incident is a talkgroup, either by its
		 * talkgroup type or by the Talkgroup flag being set to true
		 */
		public bool isTalkgroup()
		{
			// Either source counts: an INCIDENT-typed record with the Talkgroup flag set still
			// reports true.
			return Type == EType.TALKGROUP_ADHOC || Type == EType.TALKGROUP_MANAGED || Talkgroup;
		}

		public Incident setSecure(string value)
		{
			bool result;
			bool parsed = bool.TryParse(value, out result);
		
			if (parsed) 
			{
				Secure = result;
			} 
			else 
			{
				Secure = false;
			}
			return this;
		}

		public Incident(IDatabaseReader reader)
		{
			fromRecordSet(reader);
		}

		/** Update object from a local database record
		 * @param reader a database reader
		 */
		
		private void fromRecordSet(IDatabaseReader reader)
		{
			// Each column is tested against every name with separate ifs rather than an else
			// chain; NULL cells are skipped, and Member and Talkgroup are never loaded from a row.
			for (int fld=0;fld < reader.FieldCount; fld++) {
				if (!reader.IsDBNull(fld)){
					if (reader.GetName(fld) == "incident_net_id")  {
						IncidentNetId = reader[fld] as string;
					}
					 
					if (reader.GetName(fld) == "agency")  {
						Agency = reader[fld] as string;
					}

					if (reader.GetName(fld) == "endpoint_name") {
						EndpointName = reader[fld] as string;
					}

					if (reader.GetName(fld) == "incident_name")  {
						IncidentNetName = reader[fld] as string;
					}
					if (reader.GetName(fld) == "secured")  {
						Secure = reader.GetBoolean(fld);
					}
					if (reader.GetName(fld) == "location")  {
						Location = reader[fld] as string;
					}
					if (reader.GetName(fld) == "incident_type")  {
						// Goes through ParseType, so a stored value such as "adhoc" maps to
						// TALKGROUP_ADHOC.
						Type = ParseType(reader[fld] as string);
                    }
                    if (reader.GetName(fld) == "creator")
                    {
                        Creator = reader[fld] as string;
                    }
                    if (reader.GetName(fld) == "conduit_xml")
                    {
                        conduitXml = reader.GetString(fld);
                    }
                     
				}
			}
		}

		public override string ToString()
		{
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            // Each conduit is followed by a comma, so two conduits print as "[a,b,]" and none as
            // "[]".
            foreach (Conduit cond in Conduits)
            {
                sb.Append(cond.ToString());
                sb.Append(',');
            }
            sb.Append(']');

			return "Incident{" +
				"IncidentNetId='" + IncidentNetId + '\'' +
				", agency='" + Agency + '\'' +
				", endpointName='" + EndpointName + '\'' +
				", incidentNetName='" + IncidentNetName + '\'' +
				", secure='" + Secure + '\'' +
				", location='" + Location + '\'' + 
				", conduit='" + sb.ToString() + '\'' +
				", member='" + Member + '\'' +
				", isTalkgroup='" + Talkgroup + '\'' +
				", type='" + Type + '\'' +
				", creator='" + Creator + '\'' +
				'}';
		}

		public override bool Equals(Object o)
		{
			if (this == o)
			{
				return true;
			}

			Incident incident = o as Incident;
			// Identity is IncidentNetId alone; two incidents with null ids are equal.
			return incident != null && string.Equals(IncidentNetId, incident.IncidentNetId);
		}

		public override int GetHashCode()
		{
			return IncidentNetId?.GetHashCode() ?? 0;
		}

		static internal void UpdateCopy(Incident source, Incident target)
		{
			// IncidentNetId is filled only when the target lacks one; the string fields after it
			// overwrite the target whenever the source value is non-empty.
			if (string.IsNullOrEmpty(target.IncidentNetId))
			{
				target.IncidentNetId = source.IncidentNetId;
			}

			if (!string.IsNullOrEmpty(source.Agency))
			{
				target.Agency = source.Agency;
			}

			if (!string.IsNullOrEmpty(source.ConduitXml))
			{
				target.ConduitXml = source.ConduitXml;
			}

			if (!string.IsNullOrEmpty(source.Creator))
			{
				target.Creator = source.Creator;
			}

			if (!string.IsNullOrEmpty(source.EndpointName))
			{
				target.EndpointName = source.EndpointName;
			}

			if (!string.IsNullOrEmpty(source.IncidentNetName))
			{
				target.IncidentNetName = source.IncidentNetName;
			}

			if (!string.IsNullOrEmpty(source.Location))
			{
				target.Location = source.Location;
			}

			if (!string.IsNullOrEmpty(source.Member))
			{
				target.Member = source.Member;
			}

			// These two booleans can only be raised: a source with false leaves a target's true in
			// place, so a merge never clears Secure or Talkgroup.
			if (source.Secure) {
				target.Secure = true;
			}

			if (source.Talkgroup) {
				target.Talkgroup = true;
			}
			

			if (source.Type != EType.UNKNOWN)
			{
				target.Type = source.Type;
			}
		}
	}
}
