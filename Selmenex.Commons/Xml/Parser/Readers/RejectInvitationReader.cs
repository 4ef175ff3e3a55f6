/*
 * Reads a RejectInvitation element into a message holding the endpoint id, incident net id and
 * reason, each copied as read from its child element. Names match in any case, unknown children go
 * to Parser.Skip, and XML or IO errors come out as ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RejectInvitationReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RejectInvitation rejection = new RejectInvitation();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RejectInvitation.ToString());

                // Each handled child must be consumed through its own end tag, or the next NextTag
                // would return it and stop the loop early. When a name repeats, the last value
                // wins.
                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("EndpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        rejection.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("IncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        rejection.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("Reason".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        rejection.Reason = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RejectInvitation.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return rejection;
        }
    }
}
