/*
 * Reads a ReportEndpoint element, taking the endpoint id as text and handing any Attributes child,
 * together with the message, to Parser.ReadAttributeSet. Other children are skipped, and XML or IO
 * errors come back as ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class ReportEndpointReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            ReportEndpoint reportEndpoint = new ReportEndpoint();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ReportEndpoint.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("EndpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        reportEndpoint.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("Attributes".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // No value is assigned from this call; because the message object is
                        // passed in, the attribute set reaches the message through that argument.
                        // If Attributes appears twice, the call runs twice on the same message.
                        Parser.ReadAttributeSet(reportEndpoint, parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.ReportEndpoint.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return reportEndpoint;
        }
    }
}
