/*
 * Reads an AcceptInvitation element into an AcceptInvitation message. It takes the EndpointId and
 * IncidentNetId text children, matched ignoring case, and skips any other child with Parser.Skip.
 * The parser must start on the element's start tag and is left on its end tag. XmlException and
 * IOException are rethrown as ServiceException wrapping the cause.
 */
using System;
using System.IO;
using System.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    public class AcceptInvitationReader : IReader
    {
        public IMessage Read(XmlPullParser parser) {
            var message = new AcceptInvitation();
            try {
                // The required tag is the enum member's name, so renaming that member changes the
                // element this reader accepts.
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.AcceptInvitation.ToString());
                // A missing child leaves its property unset, and a repeated child keeps the last
                // value read.
                while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                    var name = parser.GetName();
                    if ( "EndpointId".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                        message.EndpointId = Parser.ReadText(parser);
                    }
                    else if ( "IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                        message.IncidentNetId = Parser.ReadText(parser);
                    }
                    else {
                        // skip unknown tags
                        Parser.Skip(parser);
                    }
                }
                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.AcceptInvitation.ToString());
            } catch ( XmlException e ) {
                throw new ServiceException(e);
            } catch ( IOException e ) {
                throw new ServiceException(e);
            }
            return message;
        }
    }
}
