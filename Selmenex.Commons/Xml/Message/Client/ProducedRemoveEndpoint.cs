/*
 * An Endpoint subclass sent as a PRODUCED_RemoveEndpoint message; its state comes from the
 * Endpoint(Endpoint) constructor, and ToString wraps the base text.
 */
using Selmenex.Commons.Data;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	public class ProducedRemoveEndpoint : Endpoint, IMessage
	{
        public ProducedRemoveEndpoint(Endpoint endpoint) : base(endpoint)
        {
        }
		
	    public MessageType getMessageType()
	    {
		    return MessageType.PRODUCED_RemoveEndpoint;
	    }

	    public override string ToString()
	    {
		    return "ProducedRemoveEndpoint{" + base.ToString() + '}';
	    }
    }
}
