/*
 * Carries an invitation to an incident together with the endpoint that sent it, compared and
 * hashed by those two values.
 */
using System;
using System.Xml;
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	public class Invitation : IMessage
	{
        public Incident Incident { get; set; }
        public Endpoint InvitingEndpoint { get; set; }

	    public MessageType getMessageType()
	    {
		    return MessageType.G_INVITATION;
	    }

	    public override bool Equals(object o)
	    {
		    if (this == o) return true;

		    if (!(o is Invitation)) return false;

		    Invitation that = (Invitation) o;

		    // Each field is compared with its own Equals, and a null field matches only a null
		    // field.
		    if (Incident != null ? !Incident.Equals(that.Incident) : that.Incident != null) return false;
		    if (InvitingEndpoint != null ? !InvitingEndpoint.Equals(that.InvitingEndpoint) : that.InvitingEndpoint != null) return false;

		    return true;
	    }

	    public override int GetHashCode()
	    {
		    int result = Incident != null ? Incident.GetHashCode() : 0;
		    // Combines as 31 * hash(Incident) + hash(InvitingEndpoint), with null counted as 0,
		    // keeping it consistent with Equals.
		    result = 31 * result + (InvitingEndpoint != null ? InvitingEndpoint.GetHashCode() : 0);
		    return result;
	    }

	    public override string ToString()
	    {
		    // Prints the endpoint's own ToString under the label InvitingEndpointId.
		    return "Invitation{" +
				    "Incident=" + Incident +
				    ", InvitingEndpointId='" + InvitingEndpoint + '\'' +
				    '}';
	    }

	}
}
