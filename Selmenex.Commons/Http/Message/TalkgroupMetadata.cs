/*
 * Describes a talkgroup by name, nullable active flag, incident type and creator, where equality
 * and hashing use only Name and Creator.
 */
using System;
using static Selmenex.Commons.Data.Incident;

namespace Selmenex.Commons.Http.Message
{
    public class TalkgroupMetadata
    {
        public string Name { get; set; }

        public bool? Active { get; set; }

        /// <summary>
        /// A null value leaves Active as it was; other text goes through bool.TryParse, which
        /// accepts "true" or "false" in any case, so "TRUE" gives true while "yes" or "1" gives
        /// false.
        /// </summary>
        public void setActive(string value)
        {
            if(value != null)
            {
                bool result = false;
                bool.TryParse(value, out result);
                Active = result;
            }
        }

        public EType Type { get; set; }

        public string Creator { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;

            if (!(o is TalkgroupMetadata)) return false;

            TalkgroupMetadata that = (TalkgroupMetadata)o;

            // Name and Creator must both match, null matching only null; Active and Type are not
            // compared.
            if (Name != null ? !Name.Equals(that.Name) : that.Name != null) return false;
            return !(Creator != null ? !Creator.Equals(that.Creator) : that.Creator != null);

        }

        public override int GetHashCode()
        {
            int result = Name != null ? Name.GetHashCode() : 0;
            result = 31 * result + (Creator != null ? Creator.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "TalkgroupMetadata{" +
                    "mName='" + Name + '\'' +
                    ", mActive=" + Active +
                    ", mType='" + Type + '\'' +
                    ", mCreator='" + Creator + '\'' +
                    '}';
        }
    }
}
