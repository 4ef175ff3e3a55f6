/*
 * Reads a ChallengeResponse element into a ChallengeResponse message, keeping the Response child's
 * text, matched ignoring case. Unknown children are skipped, and the parser goes from the start
 * tag to the matching end tag. XmlException and IOException are wrapped in ServiceException.
 */
using System;
using System.IO;
using System.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    public class ChallengeResponseReader : IReader
    {
        public IMessage Read(XmlPullParser parser) {
            var message = new Message.ChallengeResponse();
            try {
                // The tag name is derived from the enum member, matching the name
                // getReaderInstance parsed to choose this reader.
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ChallengeResponse.ToString());
                // If Response repeats, the last value wins; if it is absent, the property is left
                // unset.
                while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                    var name = parser.GetName();
                    if ( "Response".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                        message.Response = Parser.ReadText(parser);
                    }
                    else {
                        // skip unknown tags
                        Parser.Skip(parser);
                    }
                }
                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.ChallengeResponse.ToString());
            } catch ( XmlException e ) {
                throw new ServiceException(e);
            } catch ( IOException e ) {
                throw new ServiceException(e);
            }
            return message;
        }
    }
}
