/**
 * This message is produced when a client connection has been lost, but is in the process of being restored.
 *
 * Serialization Notation (roughly):
 *
 * ClientReconnecting ::= "<ClientReconnecting />"
 */

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// Has no fields. It marks the time between losing the connection and getting it back, before
    /// ClientReconnected.
    /// </summary>
    public class ClientReconnecting : IMessage
    {
        /// <summary>
        /// This is a locally produced type, not one received from the switching service.
        /// </summary>
        public MessageType getMessageType()
        {
            return MessageType.PRODUCED_ClientReconnecting;
        }
    }
}
