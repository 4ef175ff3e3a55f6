/*
 * Holds an endpoint's name, id and agency, with identity resting on EndpointId alone.
 */
namespace Selmenex.Commons.Http.Message
{
    public class TalkgroupEndpoint
    {
        public string EndpointName { get; set; }

        public string EndpointId { get; set; }

        public string Agency { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;

            if (!(o is TalkgroupEndpoint)) return false;

            TalkgroupEndpoint that = (TalkgroupEndpoint)o;

            // True when both ids are null or EndpointId.Equals matches; e.g. two endpoints with id
            // "7" but different names or agencies are equal, and the hash below uses the same id.
            return !(EndpointId != null ? !EndpointId.Equals(that.EndpointId) : that.EndpointId != null);

        }

        public override int GetHashCode()
        {
            return EndpointId != null ? EndpointId.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return "TalkgroupEndpoint{" +
                    "endpointId='" + EndpointId + '\'' +
                    " name='" + EndpointName + '\'' +
                    " agency='" + Agency + '\'' +
                    '}';
        }
    }

}
