/*
 * Message with no fields; its only behavior is reporting MessageType.DatabaseTransferBegin.
 */
namespace Selmenex.Commons.Xml.Message
{
    public class DatabaseTransferBegin : IMessage
    {
        public MessageType getMessageType()
        {
            return MessageType.DatabaseTransferBegin;
        }
    }
}
