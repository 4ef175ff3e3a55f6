/*
 * Pairs a channel with a name, both fixed at construction since the setters are private, and
 * compares and hashes instances by both values.
 */
namespace Selmenex.Commons.Data
{
    public class ChannelSelection
    {
        public string Channel { get; private set; }

        public string Name { get; private set; }

        public ChannelSelection(string channel, string name)
        {
            Channel = channel;
            Name = name;
        }

        public override bool Equals(object o)
        {
            // Equal when Channel and Name both match by ordinal comparison, null matching only
            // null; the hash below combines the same two values as 31 * hash(Channel) +
            // hash(Name).
            if (this == o) return true;

            if (!(o is ChannelSelection)) return false;

            ChannelSelection that = (ChannelSelection)o;

            if (!string.Equals(Channel, that.Channel)) return false;
            return string.Equals(Name, that.Name);
        }

        public override int GetHashCode()
        {
            int result = Channel != null ? Channel.GetHashCode() : 0;
            result = 31 * result + (Name != null ? Name.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "ChannelSelection{channel=" + Channel + ", name='" + Name + "'}";
        }
    }
}
