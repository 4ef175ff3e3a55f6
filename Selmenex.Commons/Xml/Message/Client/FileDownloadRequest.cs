using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message requests a download of one or more files.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileDownloadRequest ::= "<FileDownloadRequest id='string' incidentNetId='string'>" Files? "</FileDownloadRequest>"
    /// Files ::= ("<sharedFile id='string' [ localLocation='string' ] />)*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileDownloadRequest : BaseFile, IXmlSerializable
    {
                
        /// <summary>
        /// The file list and identifiers live in BaseFile. This override only picks the message
        /// type that dispatch uses.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileDownloadRequest;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileDownloadRequest{" + base.ToString() + '}';
        }
    }
}
