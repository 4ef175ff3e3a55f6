/*
 * Reads a Response element into a Response message holding its Status and Text as plain strings,
 * with no conversion of the status value. Unknown children are skipped, names match in any case,
 * and XML or IO errors are rethrown as ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class ResponseReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            Response response = new Response();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.Response.ToString());

                // If a child is missing, its property keeps the constructor's value. If it
                // repeats, the last occurrence wins because each match simply reassigns.
                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("Status".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        response.Status = Parser.ReadText(parser);
                    }
                    else if ("Text".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        response.Text = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.Response.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return response;
        }
    }
}
