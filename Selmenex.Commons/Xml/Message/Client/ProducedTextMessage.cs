/*
 * Holds the given TextMessage in a read-only property and reports PRODUCED_TextMessage as its
 * type. ToString prints empty braces when the text message is null.
 */
using Selmenex.Commons.Data;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	/// <summary>
	/// Notify from other endpoint to send text message done.
	/// </summary>
	public class ProducedTextMessage : IMessage
	{
        public ProducedTextMessage(TextMessage textMessage)
        {
            TextMessage = textMessage;
        }
		
	    public TextMessage TextMessage { get; }

	    public MessageType getMessageType()
	    {
		    return MessageType.PRODUCED_TextMessage;
	    }

	    public override string ToString()
	    {
		    if (TextMessage == null)
		    {
			    return "ProducedTextMessage{}";
		    }
		    return "ProducedTextMessage{" + TextMessage + '}';
	    }
    }
}
