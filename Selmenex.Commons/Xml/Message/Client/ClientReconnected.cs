/**
 * This message is produced when a client connection has been reestablished just after it has been lost.
 *
 * Serialization Notation (roughly):
 *
 * ClientReconnected ::= "<ClientReconnected />"
 */

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// Has no fields, so only the type carries meaning. The client raises it after a lost
    /// connection has come back.
    /// </summary>
    public class ClientReconnected : IMessage
    {
        /// <summary>
        /// This is a locally produced type, not one received from the switching service.
        /// </summary>
        public MessageType getMessageType()
        {
            return MessageType.PRODUCED_ClientReconnected;
        }
    }
}
