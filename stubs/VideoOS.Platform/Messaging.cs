// Stand-in for the messaging part of the video management client's plug-in SDK
// (VideoOS.Platform.Messaging): messages between plug-in and host and the data they carry. See
// Platform.cs.
namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class Message
    {
        public Message(string messageId, object data = null)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; set; }
        public FQID RelatedFQID { get; set; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public class MultiWindowCommandData
    {
        public FQID Screen { get; set; }
        public FQID Window { get; set; }
        public FQID View { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string MultiWindowCommand { get; set; }
        public bool PlaybackSupportedInFloatingWindow { get; set; }
    }

    public class SetSelectedViewItemData
    {
        public string MoveCommand { get; set; }
        public int LayoutIndex { get; set; }
    }

    public enum SmartClientMessageDataType { Warning }

    public class SmartClientMessageData
    {
        public bool IsClosable { get; set; }
        public object MessageId { get; set; }
        public SmartClientMessageDataType MessageType { get; set; }
        public string Message { get; set; }
    }
}
