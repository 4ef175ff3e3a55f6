/*
 * An IncidentMember subclass sent as a PRODUCED_RemoveIncidentMember message; its state comes from
 * the IncidentMember(IncidentMember) constructor, and ToString wraps the base text.
 */
using Selmenex.Commons.Data;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	public class ProducedRemoveIncidentMember : IncidentMember, IMessage
	{
        public ProducedRemoveIncidentMember(IncidentMember member) : base(member)
        {
        }
		
	    public MessageType getMessageType()
	    {
		    return MessageType.PRODUCED_RemoveIncidentMember;
	    }

	    public override string ToString()
	    {
		    return "ProducedRemoveIncidentMember{" + base.ToString() + '}';
	    }
    }
}
