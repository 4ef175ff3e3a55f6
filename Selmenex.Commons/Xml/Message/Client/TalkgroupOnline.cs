/*
 * Announces by name that a talkgroup is online. Two instances are equal when their names are equal
 * as ordinal strings, both null included. The hash is the name's hash, or 0 for null.
 */
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	public class TalkgroupOnline : IMessage
	{
		public string Name { get; set; }

	    public MessageType getMessageType()
	    {
		    return MessageType.G_TALKGROUP_ONL;
	    }

	    public override bool Equals(object o)
	    {
		    if (this == o) return true;

		    if (!(o is TalkgroupOnline)) return false;

		    TalkgroupOnline that = (TalkgroupOnline) o;

		    return string.Equals(Name, that.Name);
	    }

	    public override int GetHashCode()
	    {
            if (Name != null)
                return Name.GetHashCode();
            return 0;
	    }

	    public override string ToString()
	    {
		    // The doubled braces are literal, so a name "A" gives TalkgroupOnline{Name='A'}.
		    return $"TalkgroupOnline{{Name='{Name}'}}";
	    }
	}
}
