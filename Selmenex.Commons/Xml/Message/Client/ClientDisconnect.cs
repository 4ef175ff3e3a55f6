/*
 * Holds one text Message and reports itself as MessageType.G_DISCONNECT; equality, hashing and
 * ToString all depend on that text alone, so two instances with the same text, or both with null,
 * are equal.
 */
using System;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message is produced when the channel GD channel is unexpectedly disconnected.
    ///
    /// Serialization Notation (roughly):
    ///
    /// ClientDisconnect ::= "<ClientDisconnect message='string' />"
    /// string ::= UnicodeString
    /// </summary>
    public class ClientDisconnect : IMessage
    {
        public ClientDisconnect(string message)
        {
            Message = message;
        }

        public string Message { get; set; }


        public MessageType getMessageType()
        {
            return MessageType.G_DISCONNECT;
        }

        public override string ToString()
        {
            return "ClientDisconnect{" +
                   "mMessage='" + Message + '\'' +
                   '}';
        }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            var that = o as ClientDisconnect;
            if (that == null) return false;

            return string.Equals(Message, that.Message);
        }

        public override int GetHashCode()
        {
            // A null Message hashes to 0, which agrees with Equals treating two null messages as
            // equal.
            return Message != null ? Message.GetHashCode() : 0;
        }
    }
}
