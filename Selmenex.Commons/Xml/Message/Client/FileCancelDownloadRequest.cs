using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message requests that a pending download request be canceled.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileCancelDownloadRequest ::= "<FileDownloadRequest id="string" incidentNetId='string'>" Files? "</FileDownloadRequest>"
    /// Files ::= ("<file id="string" [ localLocation="string" ] />)*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileCancelDownloadRequest : BaseFile, IXmlSerializable
    {
                
        /// <summary>
        /// Shares the BaseFile payload with the other file messages. Only the reported type sets
        /// this message apart.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileCancelDownloadRequest;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileCancelDownloadRequest{" + base.ToString() + '}';
        }
    }
}
