using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message requests sharing of one or more files with collaboration session participants.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileShareRequest ::= "<FileShareRequest id="string" incidentNetId='string'>" Files? "</FileShareRequest>"
    /// Files ::= ("<file id="string" path="string">)*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileShareRequest : BaseFile, IXmlSerializable
    {
                
        /// <summary>
        /// The file list and identifiers live in BaseFile. This override only picks the message
        /// type that dispatch uses.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileShareRequest;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileShareRequest{" + base.ToString() + '}';
        }
    }
}
