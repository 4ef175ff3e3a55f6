/*
 * Parses a RemoveIncidentNetMember element into a message with the incident net id, endpoint id
 * and reason, copying each child's text unchanged. Matching ignores case, unknown children are
 * skipped rather than rejected, and XML or IO failures become ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RemoveIncidentNetMemberReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RemoveIncidentNetMember removeMember = new RemoveIncidentNetMember();

            try
            {
                // The expected tag name comes from MessageType.RemoveIncidentNetMember.ToString(),
                // and the same value is required again for the closing tag after the loop.
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RemoveIncidentNetMember.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("IncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        removeMember.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("EndpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        removeMember.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("Reason".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        removeMember.Reason = Parser.ReadText(parser);
                    }
                    else
                    {
                        // Skip has to consume the whole unknown child, including anything nested
                        // in it, for the loop to move on to the next sibling.
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RemoveIncidentNetMember.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return removeMember;
        }
    }
}
