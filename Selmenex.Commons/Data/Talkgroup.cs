/*
 * Holds one talkgroup's name, active flag, type and creator, filled from a database row by column
 * name, from text values, or by merging another instance; equality and hashing use only Name.
 */
using System;
using Selmenex.Commons.Dao;

namespace Selmenex.Commons.Data {
	
	public class Talkgroup
    {
        public Talkgroup()
        {
        }

        /// <summary>
        /// Unknown columns and NULL values are skipped, so those properties keep their defaults:
        /// null for Name, Creator and Active, and 0 for Type.
        /// </summary>
        public Talkgroup(IDatabaseReader reader)
        {
			for (int i = 0; i < reader.FieldCount; i++)
			{
				if (!reader.IsDBNull(i))
				{
					switch (reader.GetName(i))
					{
						case "creator":
							Creator = reader.GetString(i);
							break;
						case "talkgroup_active":
							Active = reader.GetBoolean(i);
							break;
						case "talkgroup_name":
							Name = reader.GetString(i);
							break;
						case "type":
							Type = Incident.ParseType(reader.GetString(i));
							break;
					}
				}
			}
        }

        /// <summary>
        /// The new object starts empty, so every field the source has set is copied.
        /// </summary>
        public Talkgroup(Talkgroup tg)
        {
            UpdateCopy(tg, this);
        }

        public string Name { get; set; }

        public bool? Active { get; set; }

        public Incident.EType Type { get; set; }

        public string Creator { get; set; }

		/// <summary>
		/// Two talkgroups with the same Name are equal even if their other fields differ, and
		/// GetHashCode hashes Name alone to match.
		/// </summary>
		public override bool Equals(Object o)
        {
            if (this == o) return true;
            if (!(o is Talkgroup)) return false;
            var other = (Talkgroup)o;
            if (!String.Equals(Name, other.Name)) return false;
            return true;
        }

		public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

		public override String ToString()
        {
            return "Talkgroup{" +
                    "mName='" + Name + '\'' +
                    ", mActive='" + Active + '\'' +
                    ", mType='" + Type + '\'' +
                    ", mCreator='" + Creator + '\'' +
                    '}';
        }

        /// <summary>
        /// A null value leaves Active unchanged. Text that bool.TryParse rejects sets it to false:
        /// "yes" gives false, while "TRUE" gives true.
        /// </summary>
        public void SetActive(String value)
        {
            if (value != null)
            {
                bool.TryParse(value, out var b);
                Active = b;
            }
        }
        public void SetType(String value)
        {
            Type = Incident.ParseType(value);
        }

        /// <summary>
        /// Merges source into dest. Name is filled only when dest has none, while Creator, Type and
        /// Active overwrite dest whenever the source value is non-empty, non-zero or non-null.
        /// </summary>
        internal static void UpdateCopy(Talkgroup source, Talkgroup dest)
        {
            if (string.IsNullOrEmpty(dest.Name))
            {
                dest.Name = source.Name;
            }
            if (!string.IsNullOrEmpty(source.Creator))
            {
                dest.Creator = source.Creator;
            }
            if (source.Type != 0)
            {
                dest.Type = source.Type;
            }
            if (source.Active != null)
            {
                dest.Active = source.Active;
            }
        }
    }
}
