/*
 * Message with no fields; its only behavior is reporting MessageType.DatabaseTransferComplete.
 */
namespace Selmenex.Commons.Xml.Message
{
    public class DatabaseTransferComplete : IMessage
    {
        public MessageType getMessageType()
        {
            return MessageType.DatabaseTransferComplete;
        }
    }
}
