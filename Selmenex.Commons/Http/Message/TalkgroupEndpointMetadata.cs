/*
 * Carries an endpoint's status, channel value, EpVnic flag and integer fields for active and
 * inactive ad hoc, managed and panic entries, all as plain settable properties. Equality and
 * hashing look at EndpointId only.
 */
namespace Selmenex.Commons.Http.Message
{
    public class TalkgroupEndpointMetadata
    {
        public string EndpointId { get; set; }

        public int AdhocActive { get; set; }

        public int AdhocInactive { get; set; }

        public int EpChannels { get; set; }

        public string Status { get; set; }

        public bool EpVnic { get; set; }

        public int ManagedActive { get; set; }

        public int ManagedInactive { get; set; }

        public int PanicActive { get; set; }

        public int PanicInactive { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;

            if (!(o is TalkgroupEndpointMetadata)) return false;

            TalkgroupEndpointMetadata that = (TalkgroupEndpointMetadata)o;

            // Two records with the same EndpointId are equal even when the status or every number
            // differs, so a set or dictionary keeps only one of them; two null ids also match.
            return !(EndpointId != null ? !EndpointId.Equals(that.EndpointId) : that.EndpointId != null);

        }

        public override int GetHashCode()
        {
            return EndpointId != null ? EndpointId.GetHashCode() : 0;
        }

        public override string ToString()
        {
            // Each value is labelled with an m prefix before its property name.
            return "TalkgroupEndpointMetadata{" +
                    "mEndpointId='" + EndpointId + '\'' +
                    ", mAdhocActive=" + AdhocActive +
                    ", mAdhocInactive=" + AdhocInactive +
                    ", mEpChannels='" + EpChannels + '\'' +
                    ", mStatus='" + Status + '\'' +
                    ", mEpVnic=" + EpVnic +
                    ", mManagedActive=" + ManagedActive +
                    ", mManagedInactive=" + ManagedInactive +
                    ", mPanicActive=" + PanicActive +
                    ", mPanicInactive=" + PanicInactive +
                    '}';
        }
    }

}
