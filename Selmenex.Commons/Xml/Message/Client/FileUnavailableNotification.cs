using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message notifies recipients that a file download has become unavailable.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileUnavailableNotification ::= "<FileUnavailableNotification id="string" incidentNetId="string">" Files? "</FileUnavailableNotification>"
    /// Files ::= ("<unavailableFile id='string' />)*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileUnavailableNotification : BaseFile, IMessage
    {
        
        /// <summary>
        /// Carries only file identifiers through BaseFile. The type tells recipients that the
        /// download is no longer available.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileUnavailableNotification;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileUnavailableNotification{" + base.ToString() + '}';
        }
    }
}
