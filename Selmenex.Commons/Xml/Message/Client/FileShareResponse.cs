using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
    /// <summary>
    /// This message notifies recipients that a file assigned to a collaboration session is being shared.
    ///
    /// Serialization Notation (roughly):
    ///
    /// FileShareResponse ::= "<FileShareResponse id="string" incidentNetId='string'>" Files? "</FileShareResponse>"
    /// Files ::= ("<sharedFile id='string' localLocation='string' sharedLocation='string' />)*
    /// </summary>
    /// <seealso cref="IMessage" />
    public class FileShareResponse : BaseFile 
    {
                
        /// <summary>
        /// Uses the same BaseFile payload as the share request. The type marks it as the notice
        /// that sharing is under way.
        /// </summary>
        public override MessageType getMessageType()
        {
            return MessageType.FileShareResponse;
        }

        /// <summary>
        /// Wraps the BaseFile text so log lines show which file message was involved.
        /// </summary>
        public override string ToString()
        {
            return "FileShareResponse{" + base.ToString() + '}';
        }
    }
}
