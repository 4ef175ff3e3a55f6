/*
 * Builds a MoveMember message from its XML element, taking the endpoint id and the source and
 * destination incident net ids from child elements as plain text. Child names are matched without
 * regard to case, other children go to Parser.Skip, and XmlException or IOException is rethrown as
 * ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class MoveMemberReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            MoveMember moveMember = new MoveMember();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.MoveMember.ToString());

                // The loop stops at the first end tag NextTag returns, so each branch must consume
                // its child through that child's own end tag or the loop would end early. A
                // repeated child overwrites the earlier value.
                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("DestinationIncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        moveMember.DestinationIncident = Parser.ReadText(parser);
                    }
                    else if ("EndpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        moveMember.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("SourceIncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        moveMember.SourceIncident = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.MoveMember.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return moveMember;
        }
    }
}
