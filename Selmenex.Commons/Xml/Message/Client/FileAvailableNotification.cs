using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message notifies recipients that a specific file has become available for download.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileAvailableNotification ::= "<FileAvailableNotification incidentNetId='string'>" Files "</FileAvailableNotification>"
    /// Files ::= (" <availableFile id='string' ( localLocation="?" | sharedLocation='string' ) />")*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileAvailableNotification : BaseFile
    {
                
        /// <summary>
        /// The file data, equality and XML handling come from BaseFile. This override only picks
        /// the message type that dispatch uses.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileAvailableNotification;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileAvailableNotification{" + base.ToString() + '}';
        }
    }
}
