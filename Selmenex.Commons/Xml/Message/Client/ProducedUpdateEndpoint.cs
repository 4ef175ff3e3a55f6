/*
 * An Endpoint subclass sent as a PRODUCED_UpdateEndpoint message; its state comes from the
 * Endpoint(Endpoint) constructor, and ToString wraps the base text.
 */
using Selmenex.Commons.Data;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	public class ProducedUpdateEndpoint : Endpoint, IMessage
	{
        public ProducedUpdateEndpoint(Endpoint endpoint) : base(endpoint)
        {
	    }
		
	    public MessageType getMessageType()
	    {
		    return MessageType.PRODUCED_UpdateEndpoint;
	    }

	    public override string ToString()
	    {
		    return "ProducedUpdateEndpoint{" + base.ToString() + '}';
	    }
    }	
}
