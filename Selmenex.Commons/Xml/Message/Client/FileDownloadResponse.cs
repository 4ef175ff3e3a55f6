using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message notifies the recipient that a file download has completed, or has failed.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileDownloadResponse ::= "<FileDownloadResponse id='string' incidentNetId='string'>" Files? "</FileDownloadResponse>"
    /// Files ::= ("<downloadedFile id='string' [ localLocation='string' ] [ failureText='string' ]  />)*
    ///
    /// The 'failureText' may be one of the following:
    ///
    /// * BadContents
    /// * BadRequest
    /// * BadURL
    /// * Canceled
    /// * HostUnreachable
    /// * Unknown
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileDownloadResponse : BaseFile
    {
        /// <summary>
        /// One response type covers both completed and failed downloads. Failures are told apart by
        /// the per-file failureText, not by the message type.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileDownloadResponse;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileDownloadResponse{" + base.ToString() + '}';
        }
    }
}
