/*
 * Holds the SIP URI, transport type and local IP address of that message, with value equality over
 * all three fields.
 */
using System;
using System.Net;

namespace Selmenex.Commons.Xml.Message.Client
{
	/// <summary>
	/// Sent to client by the server and indicates where a client should connect to to start sending SIP messages.
	/// </summary>
	
	public class SipAddrReceived : IMessage
	{
        public string SipUri { get; set; }
        public string TransportType { get; set; }
        public IPAddress LocalAddress { get; set; }

	    public MessageType getMessageType()
	    {
		    return MessageType.G_SIP_ADDR_RECEIVED;
	    }

	    public override bool Equals(object o)
	    {
		    if (this == o) return true;

		    if (!(o is SipAddrReceived other)) return false;

		    // The strings are compared ordinally with null matching null; the addresses match when
		    // both are null or when IPAddress.Equals holds.
		    return string.Equals(SipUri, other.SipUri) && string.Equals(TransportType, other.TransportType) && (LocalAddress == null && other.LocalAddress == null || LocalAddress != null && LocalAddress.Equals(other.LocalAddress));
	    }

	    public override int GetHashCode()
	    {
		    // Combines the three hashes as ((31 * hash(SipUri)) + hash(TransportType)) * 31 +
		    // hash(LocalAddress), with null counted as 0, in step with Equals.
		    int result = SipUri != null ? SipUri.GetHashCode() : 0;
		    result = 31 * result + (TransportType != null ? TransportType.GetHashCode() : 0);
		    result = 31 * result + (LocalAddress != null ? LocalAddress.GetHashCode() : 0);
		    return result;
	    }

	    public override string ToString()
	    {
		    return "SipAddrReceived{SipUri='" + SipUri + "', TransportType='" + TransportType + "', LocalAddress='" + LocalAddress + "'}";
	    }
    }

}
