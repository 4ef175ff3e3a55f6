/*
 * Contract for message objects that report their MessageType, the same type IMessageFilter lists.
 */
namespace Selmenex.Commons.Xml.Message
{
    public interface IMessage
    {
        MessageType getMessageType();
    }
}
