/*
 * Reads a RequestExternalChannelSelection element into a request holding the incident net id, the
 * endpoint id and a list of ChannelSelection entries. The Channels text is split into entries
 * whose names are URL-decoded, while the other values are stored as read. Malformed Channels text
 * raises a ServiceException that includes the text. XML or IO errors are wrapped the same way, and
 * unknown children are skipped.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;
    using Data;

    public class RequestExternalChannelSelectionReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            RequestExternalChannelSelection request = new RequestExternalChannelSelection();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.RequestExternalChannelSelection.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        request.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("EndpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        request.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("Channels".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Parse the channel string in the form "id:name id:name ..."
                        String text = Parser.ReadText(parser);
                        try
                        {
                            // For "7:Fire%20Ops 9:EMS", the list gets ("7", "Fire Ops") then ("9",
                            // "EMS"). Only the name is URL-decoded; the id is kept as written.
                            List<ChannelSelection> channels = new List<ChannelSelection>();
                            // Empty entries from doubled, leading or trailing spaces are dropped,
                            // so an empty list gives no channels.
                            foreach (String pair in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // A pair with no colon gives a one-element array, so kvp[1] throws
                                // and the catch below turns that into ServiceException. With extra
                                // colons, as in "1:a:b", only "a" is used as the name.
                                String[] kvp = pair.Split(':');
                                channels.Add(new ChannelSelection(kvp[0], WebUtility.UrlDecode(kvp[1])));
                            }
                            // The list is assigned only after every pair has parsed, so one bad
                            // pair leaves Channels unset from this element. A later Channels child
                            // replaces the whole list.
                            request.Channels = channels;
                        }
                        catch (Exception ex)
                        {
                            throw new ServiceException("Couldn't parse RequestExternalChannelSelection: " + text, ex);
                        }
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.RequestExternalChannelSelection.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return request;
        }
    }
}
