using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message notifies the recipient of a download cancellation or failure.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileCancelDownloadResponse ::= "<FileDownloadResponse id="string" incidentNetId='string'>" Files? "</FileDownloadResponse>"
    /// Files ::= ("<file id="string" [ failureText="string" ] />)*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileCancelDownloadResponse : BaseFile
    {
                
        /// <summary>
        /// Uses the same BaseFile payload as the request. The type tells a cancel or failure notice
        /// apart from a download result.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileCancelDownloadResponse;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileCancelDownloadResponse{" + base.ToString() + '}';
        }
    }
}
