/*
 * An Incident subclass sent as a PRODUCED_DefineIncident message. Its state is set by passing the
 * given incident to the Incident(Incident) constructor, and ToString wraps the base text as
 * ProducedDefineIncident{...}.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Util;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	/// <summary>
	/// Notify from other endpoint to new incident done.
	/// </summary>
	public class ProducedDefineIncident : Incident, IMessage
	{
        public ProducedDefineIncident(Incident incident) : base(incident)
        {
        }
		
	    public MessageType getMessageType()
	    {
		    return MessageType.PRODUCED_DefineIncident;
	    }

	    public override string ToString()
	    {
		    return "ProducedDefineIncident{" + base.ToString() + '}';
	    }
    }
}
