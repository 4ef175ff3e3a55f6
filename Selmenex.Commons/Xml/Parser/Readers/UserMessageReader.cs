/*
 * Reads a UserMessage element into a UserMessage with type, request id, title, keep-on-top flag,
 * text and button label. Title and Text are URL-decoded after reading and the others are kept as
 * read. KeepOnTop is passed as text to setKeepOnTop. Unknown children are skipped, and XML or IO
 * errors become ServiceException.
 */
using System.Net;
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class UserMessageReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            UserMessage userMessage = new UserMessage();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.UserMessage.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("Type".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        userMessage.Type = Parser.ReadText(parser);
                    }
                    else if ("RequestId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        userMessage.RequestId = Parser.ReadText(parser);
                    }
                    else if ("Title".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // WebUtility.UrlDecode turns "+" and percent escapes into characters, so
                        // "Shift+change%21" becomes "Shift change!".
                        userMessage.Title = WebUtility.UrlDecode(Parser.ReadText(parser));
                    }
                    else if ("KeepOnTop".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The value stays a string here; how that text becomes a flag is up to
                        // setKeepOnTop.
                        userMessage.setKeepOnTop(Parser.ReadText(parser));
                    }
                    else if ("Text".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        userMessage.Text = WebUtility.UrlDecode(Parser.ReadText(parser));
                    }
                    else if ("Buttons".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Buttons is not decoded, so any percent escapes or plus signs in it are
                        // kept in ButtonLabel as sent.
                        userMessage.ButtonLabel = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.UserMessage.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }
            return userMessage;
        }
    }
}
