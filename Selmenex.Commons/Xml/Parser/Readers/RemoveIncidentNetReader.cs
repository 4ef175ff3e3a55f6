/*
 * Reads a RemoveIncidentNet element whose only used child is IncidentNetId; every other child is
 * skipped. XmlException and IOException are rethrown as a ServiceException built from the original
 * exception.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RemoveIncidentNetReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RemoveIncidentNet removeIncidentNet = new RemoveIncidentNet();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RemoveIncidentNet.ToString());

                // If NextTag first returns an end tag, the loop body never runs and IncidentNetId
                // keeps whatever the constructor set. A repeated IncidentNetId child leaves the
                // last value.
                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("IncidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        removeIncidentNet.IncidentNetId = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RemoveIncidentNet.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return removeIncidentNet;
        }
    }
}
