/*
 * Reads a RemoveEndpoint element, keeping only its EndpointId child and skipping every other
 * child, and wraps XmlException or IOException in ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RemoveEndpointReader : IReader
    {
        /// <summary>
		/// Parses data of type <see cref="RemoveEndpoint"/>.
		/// </summary>
		/// <param name="parser"> XML parser. </param>
		/// <returns>Instance of <see cref="RemoveEndpoint"/>.</returns>
        public IMessage Read(XmlPullParser parser)
        {
            RemoveEndpoint removeEndpoint = new RemoveEndpoint();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RemoveEndpoint.ToString());

                // A message with no EndpointId child still returns normally, with EndpointId left
                // at the value the constructor gave it. If several appear, the last one is kept.
                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("EndpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Children named "endpointid" or "ENDPOINTID" also match here, since the
                        // comparison is ordinal and ignores case.
                        removeEndpoint.EndpointId = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RemoveEndpoint.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return removeEndpoint;
        }
    }
}
