/*
 * Reads a RemoveMember element into a RemoveMember message, taking the incident net id, endpoint
 * id and reason from its children as plain text. Names match case-insensitively, anything else is
 * skipped, and XML or IO errors are turned into ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RemoveMemberReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RemoveMember removeMember = new RemoveMember();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RemoveMember.ToString());

                // The loop runs until NextTag yields an end tag, so the handlers below must leave
                // the parser on each child's own end tag. A repeated child replaces the earlier
                // value.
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
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RemoveMember.ToString());
            }
            catch (XmlException e)
            {
                // Exceptions of other types are not caught here and reach the caller as they are.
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
