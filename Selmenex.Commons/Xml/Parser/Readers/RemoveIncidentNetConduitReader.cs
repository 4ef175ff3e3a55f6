/*
 * Reads a RemoveIncidentNetConduit element into a message carrying the incident net id and a name,
 * both as plain text. Any other child is skipped, and XML or IO errors are wrapped in
 * ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RemoveIncidentNetConduitReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RemoveIncidentNetConduit removeIncidentNetConduit = new RemoveIncidentNetConduit();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RemoveIncidentNetConduit.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("IncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        removeIncidentNetConduit.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("name".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        removeIncidentNetConduit.Name = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RemoveIncidentNetConduit.ToString());
            }
            catch (XmlException e)
            {
                // Only XmlException and IOException are wrapped here; any other exception from the
                // parser calls propagates to the caller unchanged.
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return removeIncidentNetConduit;
        }
    }
}
