/*
 * Reads a SelectExternalChannel element into a message with the incident net id, endpoint id and
 * channel, all taken as text. Unlike the channel handling in RequestExternalChannelSelectionReader
 * and UpdateIncidentNetMemberReader, the Channel value is not split or URL-decoded here. Unknown
 * children are skipped, and XML or IO errors become ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class SelectExternalChannelReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            SelectExternalChannel selectExternalChannel = new SelectExternalChannel();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.SelectExternalChannel.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("IncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        selectExternalChannel.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("EndpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        selectExternalChannel.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("Channel".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Whatever text ReadText returns is stored as is, so a value such as
                        // "7:Fire%20Ops" keeps its colon and percent escapes.
                        selectExternalChannel.Channel = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.SelectExternalChannel.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return selectExternalChannel;
        }
    }
}
