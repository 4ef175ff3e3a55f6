/*
 * Builds a RegisteredExtApp message from its XML element by walking the child elements once and
 * copying each known one into the matching property. Most values are stored as text. The two
 * keep-alive values are parsed as unsigned integers, Options goes through Parser.ReadOptions and
 * Attributes through Parser.ReadAttributeSet. Names are matched case-insensitively and unknown
 * children are skipped. XmlException or IOException is rewrapped as ServiceException, while other
 * exceptions pass through unchanged.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class RegisteredExtAppReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RegisteredExtApp registeredApp = new RegisteredExtApp();

            try
            {
                // Called before the loop so reading starts from the message's own start tag; the
                // Require after the loop pairs with it for the closing tag.
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RegisteredExtApp.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("Id".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.Id = Parser.ReadText(parser);
                    }
                    else if ("Type".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.Type = Parser.ReadText(parser);
                    }
                    else if ("Agency".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.Agency = Parser.ReadText(parser);
                    }
                    else if ("Name".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.Name = Parser.ReadText(parser);
                    }
                    else if ("KeepAliveWait".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        uint keepAliveWaitVal;
                        // If TryParse fails, KeepAliveWait keeps whatever the new object held. For
                        // example, "30" stores 30, while "-5", "abc" or "4294967296" (one past
                        // uint.MaxValue) store nothing and raise no error.
                        if (uint.TryParse(Parser.ReadText(parser), out keepAliveWaitVal))
                        {
                            registeredApp.KeepAliveWait = keepAliveWaitVal;
                        }
                    }
                    else if ("KeepAliveTimeout".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        uint keepAliveTimeoutVal;
                        // Same rule as KeepAliveWait: only text that fits in a uint replaces the
                        // current value, so a bad timeout is ignored silently.
                        if (uint.TryParse(Parser.ReadText(parser), out keepAliveTimeoutVal))
                        {
                            registeredApp.KeepAliveTimeout = keepAliveTimeoutVal;
                        }
                    }
                    else if ("Controls".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.Controls = Parser.ReadText(parser);
                    }
                    else if ("AllowedCapabilities".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.AllowedCapabilities = Parser.ReadText(parser);
                    }
                    else if ("ApiVersion".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.ApiVersion = Parser.ReadText(parser);
                    }
                    else if ("Options".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        registeredApp.Options = Parser.ReadOptions(parser);
                    }
                    else if ("Attributes".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadAttributeSet is handed the message object itself and its result is
                        // not used, so any attributes it reads reach the message through that
                        // argument.
                        Parser.ReadAttributeSet(registeredApp, parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RegisteredExtApp.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return registeredApp;
        }
    }
}
