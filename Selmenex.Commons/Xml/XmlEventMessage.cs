/*
 * Immutable wrapper around an IMessage whose equality and hash code both delegate to the wrapped
 * message.
 */
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Xml
{
    public class XmlEventMessage
    {
        public IMessage Message { get; }

        public XmlEventMessage(IMessage message)
        {
            Message = message;
        }

        public override string ToString() {
            return "XmlEventMessage{mMessage=" + Message + '}';
        }

        public override bool Equals(object o) {
            if (this == o)
                return true;
            if (!(o is XmlEventMessage))
                return false;
            XmlEventMessage that = (XmlEventMessage) o;
            // The static object.Equals handles null on either side, so two wrappers of null
            // messages are equal.
            return Equals(Message, that.Message);
        }

        public override int GetHashCode() {
            // A null message hashes to 0, which agrees with Equals treating two null messages as
            // equal.
            return Message == null ? 0 : Message.GetHashCode();
        }
    }
}
