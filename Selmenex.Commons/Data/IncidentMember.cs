/*
 * Describes one endpoint's membership in an incident net, combining membership columns (invitation
 * status, selected channel, destination, device-control XML) with endpoint columns read from the
 * same row. It can be filled from a reader row, merged from another member with UpdateCopy, or
 * updated by string-parsing setters that change a field only when the text parses. Device controls
 * are kept as an XML string, and the DevControls property converts them to and from IDevControl
 * objects on each access. Unlike Endpoint and Incident, Equals and GetHashCode compare every
 * stored field, not an id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Selmenex.Commons.Dao;

namespace Selmenex.Commons.Data
{
	public class IncidentMember
	{
		public IncidentMember()
		{
		}

		public IncidentMember(IDatabaseReader set)
		{
			// Loads only the columns that are present and non-null in the reader's current row.
			loadFromRecord(set);
		}

		public IncidentMember(IncidentMember im)
		{
			// The new object starts blank, so every field the source holds is copied over.
			UpdateCopy(im, this);
		}

		/// <summary>
		/// NULL is both the default and the fallback for unparsable status text.
		/// </summary>
		public enum EStatus { NULL, INVITED, ACCEPTED, REJECTED }

        public string IncidentNetId { get; set; } = null; // incidentNetId

        /** The object's endpoint ID. */
        public string EndpointId { get; set; } = null;

        public string InvitingEndpoint { get; set; } = null;

        public string Destination { get; set; } = null;

        public string ChannelID { get; set; } = null;

        public string ChannelName { get; set; } = null;

        public EStatus Status { get; set; } = EStatus.NULL;

        public string Callsign { get; set; } = null;

        public string UsesConduit { get; set; } = null;

        public string DevControlXml { get; set; } = null; // Stores the device control XML.  This will be parsed as needed...

		/** Convenience function to get member's device controls parsed from DevControlXml
		 */
		
		public List<IDevControl> DevControls
		{
			get
			{
				// Returns a fresh list on each read; changes to it persist only when the list is
				// assigned back.
				List<IDevControl> list = new List<IDevControl>();
				if (!string.IsNullOrEmpty(DevControlXml))
				{
					// container of device controls
					XElement container = XElement.Parse(DevControlXml);
					// Only children named BinaryControl are converted; any other element is
					// skipped without error.
					foreach (XElement devCntlXml in container.Elements())
					{
                        if (devCntlXml.Name == "BinaryControl")
                        {
                            list.Add(BinaryControl.FromXElement(devCntlXml));
                        }
					}
				}
				return list;
			}
			set
			{
                // A container is always written, so assigning null or an empty list stores
                // "<DevControls />" rather than null, unlike Incident.Conduits.
                XElement xml = new XElement("DevControls");
                if (value != null)
                {
                    foreach (IDevControl dev in value)
                    {
                        xml.Add(dev.ToXElement());
                    }
                }
				DevControlXml = xml.ToString(SaveOptions.DisableFormatting);
			}
		}

		public void SetSecured(string value)
		{
			bool result;
			// Only a parsable value changes Secured; "yes" or null leaves the previous value, null
			// included.
			if (bool.TryParse(value, out result))
			{
				Secured = result;      // in table as 'secured'
			}
		}

		/// <summary>
		/// Reuses Endpoint's type enum, so member and endpoint types compare directly.
		/// </summary>
		public Endpoint.EType Type { get; set; } = Endpoint.EType.UNKNOWN;

		public string Agency { get; set; } = null;  // agency owner of this endpoint

		/** The name the operator sees */
		public string Name { get; set; } = null;

        public string IconIndex { get; set; } = null;

		public bool? Secured { get; set; } = null;

		public bool? Controllable { get; set; } = null;

		public string Capability { get; set; } = null;

		public string Location { get; set; } = null;  // in table as 'location'

		public bool? DoNotDisturb { get; set; } = null;

		public void SetControllable(string value)
		{
			bool result;
			if (bool.TryParse(value, out result))
			{
				Controllable = result;    
			}
		}

		public void SetDoNotDisturb(string value)
		{
			bool result;
			if (bool.TryParse(value, out result))
			{
				DoNotDisturb = result;    
			}
		}

		public void SetType(string value)
		{
			Endpoint.EType result = Endpoint.EType.UNKNOWN;
			// Called without ignoreCase, so "CHAN" gives CHAN but "chan" gives UNKNOWN, unlike
			// Endpoint.setType.
			Enum.TryParse(value, out result);
			Type = result;	  // in table as 'type'
		}

		public void SetStatus(string status)
		{
			EStatus result = EStatus.NULL;
			// Upper-casing first makes "accepted" map to ACCEPTED; status must be non-null, and
			// text that names no member gives NULL.
			Enum.TryParse(status.ToUpperInvariant(), out result);
			Status = result;	  // in table as 'status'
		} // 'status' is e.g. INVITED, ACCEPTED, REJECTED, NULL

		/// <summary>
		/// Every field, EndpointId and IncidentNetId included, is overwritten whenever the source
		/// holds a value: non-empty text, a non-null flag, or an enum other than NULL or UNKNOWN.
		/// Empty or unset source fields leave the target alone.
		/// </summary>
		internal static void UpdateCopy(IncidentMember from, IncidentMember to)
		{
			if (!string.IsNullOrEmpty(from.Agency))
			{
				to.Agency = from.Agency;
			}
			if (!string.IsNullOrEmpty(from.Callsign))
			{
				to.Callsign = from.Callsign;
			}
			if (!string.IsNullOrEmpty(from.Capability))
			{
				to.Capability = from.Capability;
			}
			if (!string.IsNullOrEmpty(from.ChannelID))
			{
				to.ChannelID = from.ChannelID;
			}
			if (!string.IsNullOrEmpty(from.ChannelName))
			{
				to.ChannelName = from.ChannelName;
			}
			if (from.Controllable != null)
			{
				to.Controllable = from.Controllable;
			}
			if (!string.IsNullOrEmpty(from.Destination))
			{
				to.Destination = from.Destination;
			}
			if (!string.IsNullOrEmpty(from.DevControlXml))
			{
				to.DevControlXml = from.DevControlXml;
			}
			if (from.DoNotDisturb != null)
			{
				to.DoNotDisturb = from.DoNotDisturb;
			}
			if (!string.IsNullOrEmpty(from.EndpointId))
			{
				to.EndpointId = from.EndpointId;
			}
			if (!string.IsNullOrEmpty(from.IconIndex))
			{
				to.IconIndex = from.IconIndex;
			}
			if (!string.IsNullOrEmpty(from.IncidentNetId))
			{
				to.IncidentNetId = from.IncidentNetId;
			}
			if (!string.IsNullOrEmpty(from.InvitingEndpoint))
			{
				to.InvitingEndpoint = from.InvitingEndpoint;
			}
			if (!string.IsNullOrEmpty(from.Location))
			{
				to.Location = from.Location;
			}
			if (!string.IsNullOrEmpty(from.Name))
			{
				to.Name = from.Name;
			}
			if (from.Secured != null)
			{
				to.Secured = from.Secured;
			}
			if (from.Status != EStatus.NULL)
			{
				to.Status = from.Status;
			}
			if (from.Type != Endpoint.EType.UNKNOWN)
			{
				to.Type = from.Type;
			}
			if (!string.IsNullOrEmpty(from.UsesConduit))
			{
				to.UsesConduit = from.UsesConduit;
			}
		}

		private void loadFromRecord(IDatabaseReader set)
		{
			// Membership columns are tested first, and any other name falls to the endpoint column
			// names in the final branch. NULL cells are skipped, and Callsign and UsesConduit are
			// never read from a row.
			for (int fld=0;fld < set.FieldCount; fld++) 
			{
				if (!set.IsDBNull(fld))
				{
					string name = set.GetName(fld);
					if (name == "endpointId")  
					{
						// The 'as string' cast yields null when the cell is not a string, leaving
						// the property null.
						EndpointId = set[fld] as string;
					} 
					else if (name == "incident_net_id") 
					{
						IncidentNetId = set[fld] as string;
					} 
					else if (name == "inviting_endpoint") 
					{
						InvitingEndpoint = set[fld] as string;
					} 
					else if (name == "selected_channel_id") 
					{
						ChannelID = set[fld] as string;
					} 
					else if (name == "selected_channel_name") 
					{
						ChannelName = set[fld] as string;
					} 
					else if (name == "destination") 
					{
						Destination = set[fld] as string;
					} 
					else if (name == "dev_control_xml")
					{
						// Stored as raw XML text; parsing waits until DevControls is read.
						DevControlXml = set.GetString(fld);
					} 
					else if (name == "status")
					{
						// Status is set only while it is still NULL, so if a row carries more than
						// one non-null 'status' column, the first one read wins.
						if (Status == EStatus.NULL)
						{
							SetStatus(set.GetString(fld));
						}
					} 
					else 
					{
						// from the endpoint dao
						if (name == "agency")  
						{
							// These names match the endpoint columns read by Endpoint, so a row
							// that also carries endpoint columns fills both parts.
							Agency = set[fld] as string;
						} 
						else if (name == "endpoint_name")  
						{
							Name = set[fld] as string;
						} 
						else if (name == "type") 
						{
							// Uses SetType, which parses case-sensitively and falls back to
							// UNKNOWN.
							SetType(set.GetString(fld));
						} 
						else if (name == "iconIndex")  
						{
							IconIndex = set[fld] as string;
						} 
						else if (name == "capability")  
						{
							Capability = set[fld] as string;
						} 
						else if (name == "location")  
						{
							Location = set[fld] as string;
						} 
						else if (name == "secured")  
						{
							// Flags are read with GetBoolean directly, not through the string
							// setters.
							Secured = set.GetBoolean(fld);
						} 
						else if (name == "controllable")
						{
							Controllable = set.GetBoolean(fld);
						} 
						else if (name == "do_not_disturb")
						{
							DoNotDisturb = set.GetBoolean(fld);
						} 
					}	
				}
			}
		}


		public override string ToString()
		{
			return "IncidentMember{" +
				"incidentNetId='" + IncidentNetId + '\'' +
				", endpointId='" + EndpointId + '\'' +
				", type='" + Type + '\'' +
				", agency='" + Agency + '\'' +
				", name='" + Name + '\'' +
				", iconIndex='" + IconIndex + '\'' +
				", secured='" + Secured + '\'' +
				", controllable='" + Controllable + '\'' +
				", capability='" + Capability + '\'' +
				", callsign='" + Callsign + '\'' +
				", devCntrl='" + DevControlXml + '\'' +
				", status='" + Status + '\'' +
				", usesConduit='" + UsesConduit + '\'' +
				", channelId='" + ChannelID + '\'' +
				", channelName='" + ChannelName + '\'' +
				", location='" + Location + '\'' +
				", invitingEndpoint='" + InvitingEndpoint + '\'' +
				", destination='" + Destination + '\'' +
				", doNotDisturb'" + DoNotDisturb + '\'' +
				'}';
		}

		public override bool Equals(object o)
		{
			if (this == o)
			{
				return true;
			}

			IncidentMember im = o as IncidentMember;

			if (im == null)
			{
				return false;
			}

			// Value equality across all 19 stored fields; DevControlXml is compared as raw text,
			// so the same controls serialized differently are unequal.
			return Type == im.Type &&
				Status == im.Status &&
				string.Equals(IncidentNetId, im.IncidentNetId) &&
				string.Equals(EndpointId, im.EndpointId) &&
				string.Equals(Agency, im.Agency) &&
				string.Equals(Name, im.Name) &&
				string.Equals(IconIndex, im.IconIndex) &&
				object.Equals(Secured, im.Secured) &&
				object.Equals(Controllable, im.Controllable) &&
				string.Equals(Capability, im.Capability) &&
				string.Equals(Callsign, im.Callsign) &&
				string.Equals(UsesConduit, im.UsesConduit) &&
				string.Equals(ChannelID, im.ChannelID) &&
				string.Equals(ChannelName, im.ChannelName) &&
				string.Equals(InvitingEndpoint, im.InvitingEndpoint) &&
				string.Equals(Destination, im.Destination) &&
				object.Equals(DoNotDisturb, im.DoNotDisturb) &&
				string.Equals(Location, im.Location) &&
				string.Equals(DevControlXml, im.DevControlXml);
		}

		public override int GetHashCode()
		{
			// Combines the same 19 fields Equals compares, multiplying by 31 at each step;
			// overflow wraps in the default unchecked context. Every field is mutable, so changing
			// one after the object is stored in a hash set or dictionary makes it unfindable.
			int hash = IncidentNetId?.GetHashCode() ?? 0;
			hash = 31 * hash + (EndpointId?.GetHashCode() ?? 0);
			hash = 31 * hash + Type.GetHashCode();
			hash = 31 * hash + (Agency?.GetHashCode() ?? 0);
			hash = 31 * hash + (Name?.GetHashCode() ?? 0);
			hash = 31 * hash + (IconIndex?.GetHashCode() ?? 0);
			hash = 31 * hash + (Secured?.GetHashCode() ?? 0);
			hash = 31 * hash + (Controllable?.GetHashCode() ?? 0);
			hash = 31 * hash + (Capability?.GetHashCode() ?? 0);
			hash = 31 * hash + (Callsign?.GetHashCode() ?? 0);
			hash = 31 * hash + (DevControlXml?.GetHashCode() ?? 0);
			hash = 31 * hash + Status.GetHashCode();
			hash = 31 * hash + (UsesConduit?.GetHashCode() ?? 0);
			hash = 31 * hash + (ChannelID?.GetHashCode() ?? 0);
			hash = 31 * hash + (ChannelName?.GetHashCode() ?? 0);
			hash = 31 * hash + (Location?.GetHashCode() ?? 0);
			hash = 31 * hash + (DoNotDisturb?.GetHashCode() ?? 0);
			hash = 31 * hash + (InvitingEndpoint?.GetHashCode() ?? 0);
			hash = 31 * hash + (Destination?.GetHashCode() ?? 0);
			return hash;
		}
	}
}
