/*
 * Represents one endpoint row and builds it three ways: from a database reader row by column name,
 * by merging another Endpoint through UpdateCopy, or field by field through the string setters
 * that parse text into booleans and enums. Unset values stay null (or UNKNOWN for Status and
 * Type), and UpdateCopy relies on that to tell which fields a source actually carries. Equals and
 * GetHashCode rest on EndpointId alone, so two objects with the same id but different details
 * compare equal.
 */
using System;
using Selmenex.Commons.Dao;
using System.Linq;
using System.Text;

namespace Selmenex.Commons.Data
{
	/**
	 * Endpoint Data Access Object 
	 */
	public class Endpoint
	{

		public Endpoint()
		{
		}

		/// <summary>
		/// Fills only the columns that are present and non-null in the reader's current row; the
		/// rest keep their defaults.
		/// </summary>
		public Endpoint(IDatabaseReader reader)
		{
			fromRecordSet(reader);
		}

        public string EndpointId { get; set; } = null; // in table as 'endpointId' case sensitive

        public string Agency { get; set; } = null; // in table as 'agency'

        public string Name { get; set; } = null;

        public string IconIndex { get; set; } = null; // in table as 'iconIndex'

		/// <summary>
		/// Unparsable text, null included, leaves the TryParse result false, so Secured becomes
		/// false rather than staying null; the method returns this so calls can be chained.
		/// </summary>
		public Endpoint setSecured(string value)
		{
			bool result;
			bool.TryParse(value, out result);
			Secured = result;            // in table as 'secured'
			return this;
		}

        public bool? Secured { get; set; } = null;

		public Endpoint setControllable(string value)
		{
			bool result;
			bool.TryParse(value, out result);
			Controllable = result;      // in table as 'controllable'
			return this;
		}
        public bool? Controllable { get; set; } = null;

        public string Capability { get; set; } = null; // in table as 'capability'

        public string GroupId { get; set; } = null; // in table as 'group_id

        public string GroupName { get; set; } = null; // in table as 'group_name

		public string Location { get; set; } = null; // in table as 'location'

        public string CommunityNameList { get; set; } = null; // in table as 'comm_name_list'

		public bool? DoNotDisturb { get; set; } = null;

		public Endpoint setDoNotDisturb(string value)
		{
            bool result;
			bool.TryParse(value, out result);
			DoNotDisturb = result;      // in table as 'do_not_disturb'
			return this;
		}

		/// <summary>
		/// Names are matched case-insensitively, so "busy" gives BUSY; on failure TryParse yields
		/// the first member, UNKNOWN.
		/// </summary>
		public Endpoint setStatus(string value)
		{
			EStatus result = EStatus.UNKNOWN;
			Enum.TryParse(value, true, out result);
			Status = result;	  // in table as 'status'
			return this;
		}

        public EStatus Status { get; set; } = EStatus.UNKNOWN;

		public enum EStatus { UNKNOWN, UP, DOWN, BUSY };

		public Endpoint setType(string value)
		{
			EType result = EType.UNKNOWN;
			Enum.TryParse(value, true, out result);
			Type = result;	  // in table as 'type'
			return this;
		}

        public EType Type { get; set; } = EType.UNKNOWN;

		public enum EType { UNKNOWN, IWS, CHAN }



		/**
		 * Return true if there is valid lat/lon as seperated by a ',' string that has non-zero numbers
		 */
		public bool IsLocationValid()
		{
			if (Location == null) {
				return false;
			}
			// test to see that locations is "0, 0";

			String[] latlon = Location.Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries); 
			// Split drops empty pieces, so "12.5," yields one entry and fails here; entries beyond
			// the first two are ignored.
			if (latlon.Length < 2) {
				return false;
			}
			// The comparison is on trimmed text, not numbers: "0, 0" splits into "0" and " 0",
			// both trim to "0", and the location is rejected.
			if (latlon[0].Trim().Equals("0") && latlon[1].Trim().Equals("0")) {
				return false;
			}


			return true;
		}


		/// <summary>
		/// Starts from an all-default object, so UpdateCopy takes the source's EndpointId and every
		/// field the source has set.
		/// </summary>
		public Endpoint(Endpoint other)
		{
			UpdateCopy(other, this);
		}

		/**
		 * Update object from a local database record
		 * parms: reader a database reader
		 */

		private void fromRecordSet(IDatabaseReader reader)
		{
			// Column names are matched exactly and case-sensitively; unlisted columns are ignored,
			// and a NULL cell leaves the property at its prior value.
			for (int fld=0;fld < reader.FieldCount; fld++) {
				if (!reader.IsDBNull(fld)){
					if (reader.GetName(fld) == "endpointId")  {
						EndpointId = reader.GetString(fld);
					} else if (reader.GetName(fld) == "agency")  {
						Agency = reader.GetString(fld);
					} else if (reader.GetName(fld) == "endpoint_name")  {
						Name = reader.GetString(fld);
					} else if (reader.GetName(fld) == "iconIndex")  {

						IconIndex = reader.GetString(fld);
					} else if (reader.GetName(fld) == "secured")  {
						Secured = reader.GetBoolean(fld);
					} else if (reader.GetName(fld) == "controllable")  {
						Controllable = reader.GetBoolean(fld);
					} else if (reader.GetName(fld) == "capability")  {
						Capability = reader.GetString(fld);
					} else if (reader.GetName(fld) == "group_id")  {
						GroupId = reader.GetString(fld);
					} else if (reader.GetName(fld) == "group_name")  {
						GroupName = reader.GetString(fld);
					} else if (reader.GetName(fld) == "location")  {
						Location = reader.GetString(fld);
					} else if (reader.GetName(fld) == "comm_name_list")  {
						CommunityNameList = reader.GetString(fld);
					} else if (reader.GetName(fld) == "do_not_disturb")  {
						DoNotDisturb = reader.GetBoolean(fld);
					}  else if (reader.GetName(fld) == "status")  {
						// Unlike setStatus, Enum.Parse here is case-sensitive and throws for text
						// that names no member, instead of falling back to UNKNOWN.
						Status = (EStatus)Enum.Parse(typeof(EStatus), (reader[fld] as string));
					} else if (reader.GetName(fld) == "type") {
						Type = (EType)Enum.Parse(typeof(EType), (reader[fld] as string));
					}	

				}

			}
		}



		public override bool Equals(Object o)
		{
			if (this == o)
			{
				return true;
			}

			Endpoint endpoint = o as Endpoint;
			// Only EndpointId is compared; two endpoints whose ids are both null are also equal,
			// which matches the 0 hash below.
			return endpoint != null && string.Equals(EndpointId, endpoint.EndpointId);
		}

		public override int GetHashCode()
		{
			return EndpointId?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return "Endpoint{" +
				"EndpointId='" + EndpointId + '\'' +
				", Agency='" + Agency + '\'' +
				", Name='" + Name + '\'' +
				", Status='" + Status + '\'' +
				", IconIndex='" + IconIndex + '\'' +
				", Secured='" + Secured + '\'' +
				", Controllable='" + Controllable + '\'' +
				", Type='" + Type + '\'' +
				", Capability='" + Capability + '\'' +
				", GroupId='" + GroupId + '\'' +
				", GroupName='" + GroupName + '\'' +
				", Location='" + Location + '\'' +
				", CommunityNameList='" + CommunityNameList + '\'' +
				", DoNotDisturb='" + DoNotDisturb + '\'' +
				'}';
		}

		/**
		 * Copy from source to target if they do not exist
		 *  may add additional assessment on validation later.
		 * @param source
		 * @param target
		 */
		public static void UpdateCopy(Endpoint source, Endpoint target)
		{
			// EndpointId is filled in only when the target has none, so a merge never changes an
			// existing identity; every field below overwrites the target whenever the source holds
			// a value.
			if (string.IsNullOrEmpty(target.EndpointId))
			{
				target.EndpointId = source.EndpointId;
			}

			if (!string.IsNullOrEmpty(source.Agency))
			{
				target.Agency = source.Agency;
			}

			if (!string.IsNullOrEmpty(source.Name))
			{
				target.Name = source.Name;
			}

			if (!string.IsNullOrEmpty(source.IconIndex))
			{
				target.IconIndex = source.IconIndex;
			}

			// A nullable flag counts as set when it is not null, so a source with Secured = false
			// does overwrite a target's true.
			if (source.Secured != null)
			{
				target.Secured = source.Secured;
			}

			if (source.Controllable != null)
			{
				target.Controllable = source.Controllable;
			}

			if (!string.IsNullOrEmpty(source.Capability))
			{
				target.Capability = source.Capability;
			}

			if (!string.IsNullOrEmpty(source.GroupId))
			{
				target.GroupId = source.GroupId;
			}

			if (!string.IsNullOrEmpty(source.GroupName))
			{
				target.GroupName = source.GroupName;
			}

			if (!string.IsNullOrEmpty(source.Location))
			{
				target.Location = source.Location;
			}

			if (!string.IsNullOrEmpty(source.CommunityNameList))
			{
				target.CommunityNameList = source.CommunityNameList;
			}

			if (source.DoNotDisturb != null)
			{
				target.DoNotDisturb = source.DoNotDisturb;
			}

			// UNKNOWN marks an enum as unset; for example, a source with Status UP and Type
			// UNKNOWN changes the target's Status but keeps its Type.
			if (source.Status != EStatus.UNKNOWN)
			{
				target.Status = source.Status;
			}

			if (source.Type != EType.UNKNOWN)
			{
				target.Type = source.Type;
			}

		}
	}
}
