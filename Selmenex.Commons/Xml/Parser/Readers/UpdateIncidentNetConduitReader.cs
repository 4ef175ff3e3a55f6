/*
 * Reads an UpdateIncidentNetConduit element into a conduit message with its name, ids, conduit,
 * flow, flow state, type and receive-enable setting. Every value is read as text; only rxEnable
 * goes through a setter method, setRxEnable, instead of a property. Unknown children are skipped,
 * names match in any case, and XML or IO failures are turned into ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class UpdateIncidentNetConduitReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            UpdateIncidentNetConduit conduit = new UpdateIncidentNetConduit();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.UpdateIncidentNetConduit.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("name".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        conduit.Name = Parser.ReadText(parser);
                    }
                    else if ("incidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        conduit.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("endpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        conduit.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("conduit".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        conduit.Conduit = Parser.ReadText(parser);
                    }
                    else if ("rxEnable".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The raw text is given to setRxEnable, so the message class decides how
                        // it becomes the stored value.
                        conduit.setRxEnable(Parser.ReadText(parser));
                    }
                    else if ("flowState".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // flowState and flow are separate elements. Because the whole name is
                        // compared, flow never matches flowState, and each fills its own property.
                        conduit.FlowState = Parser.ReadText(parser);
                    }
                    else if ("flow".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        conduit.Flow = Parser.ReadText(parser);
                    }
                    else if ("type".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        conduit.Type = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                // Require is given the end tag type and the message type's name, matching the
                // start-tag call made before the loop.
                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.UpdateIncidentNetConduit.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return conduit;
        }
    }
}
