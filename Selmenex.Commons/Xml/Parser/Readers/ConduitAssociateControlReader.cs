/*
 * Turns XML message elements for conduit control association, conduit datagrams and conduit flow
 * status into message objects, with one reader class per message type. Each Read call expects the
 * pull parser to sit on the message's start tag. It walks the child elements with NextTag until it
 * reaches an end tag, copies recognised children into a new message by case-insensitive name and
 * skips the rest. It then checks the closing tag, so the parser finishes on it. Parse and I/O
 * failures come out as ServiceException, and the datagram reader also builds a nested file object
 * through ReadFileObject.
 */
using System;
using System.IO;
using System.Xml;
using Selmenex.Commons.Data;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    public class ConduitAssociateControlReader : IReader
    {
        /// <summary>
        /// The parser must be on the ConduitAssociateControl start tag, and on return it sits on
        /// that element's end tag. Children may come in any order. A repeated child overwrites the
        /// earlier value, so the last one wins, and a missing child leaves its property at whatever
        /// the new message starts with.
        /// </summary>
        public IMessage Read(XmlPullParser parser)
        {
            var m = new ConduitAssociateControl();

            try
            {
                // The expected tag name is the enum member's ToString, so the enum name and the
                // XML element name must be spelled alike, apart from case handling inside Require.
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ConduitAssociateControl.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    var name = parser.GetName();

                    // OrdinalIgnoreCase is a culture-free comparison that also matches <conduit>
                    // or <CONDUIT>.
                    if ("Conduit".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadText has to leave the parser on this child's end tag, so the next
                        // NextTag reaches the following sibling or the message's own end tag.
                        m.Conduit = Parser.ReadText(parser);
                    }
                    else if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("Control".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Control = Parser.ReadText(parser);
                    }
                    else
                    {
                        // Skip has to consume the whole unknown element; otherwise the next
                        // NextTag would return a tag inside it and the loop could stop on the
                        // wrong end tag.
                        Parser.Skip(parser);
                    }
                }

                // Confirms that the end tag the loop stopped on belongs to this message and not to
                // some nested element.
                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.ConduitAssociateControl.ToString());
            }
            catch (XmlException e)
            {
                // Both parse errors and stream errors are rethrown as ServiceException, built from
                // the caught exception.
                throw new ServiceException(e);
            }
            catch (IOException e)
            {
                throw new ServiceException(e);
            }

            return m;
        }
    }
    /// <summary>
    /// Reads the same three children as the associate-control reader, Conduit, IncidentNetId and
    /// Control, but checks the ConduitControlAssociationStatus tag and fills that message type.
    /// </summary>
    public class ConduitControlAssociationStatusReader : IReader
    {
        public IMessage Read(XmlPullParser parser)
        {
            var m = new ConduitControlAssociationStatus();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ConduitControlAssociationStatus.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    var name = parser.GetName();

                    if ("Conduit".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Conduit = Parser.ReadText(parser);
                    }
                    else if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("Control".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Control = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag,
                    MessageType.ConduitControlAssociationStatus.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (IOException e)
            {
                throw new ServiceException(e);
            }

            return m;
        }
    }
    public class ConduitDatagramReader : IReader
    {
        /// <summary>
        /// Besides the plain text fields, this reader URL-decodes Datagram and reads a nested
        /// Object element into a BaseFile. Its second catch takes every exception type, so a
        /// FormatException from the Timestamp parse in ReadFileObject also reaches the caller as
        /// ServiceException.
        /// </summary>
        public IMessage Read(XmlPullParser parser)
        {
            var m = new ConduitDatagram();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ConduitDatagram.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    var name = parser.GetName();

                    if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("SourceEndpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.SourceEndpointId = Parser.ReadText(parser);
                    }
                    else if ("Conduit".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Conduit = Parser.ReadText(parser);
                    }
                    else if ("Datagram".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        // UrlDecode turns percent escapes and plus signs back into characters, for
                        // example "a%20b+c" becomes "a b c".
                        m.Datagram = System.Net.WebUtility.UrlDecode(Parser.ReadText(parser));
                    }
                    else if ("Object".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadFileObject leaves the parser on the Object end tag, which lets this
                        // loop carry on with the next sibling.
                        m.Object = ReadFileObject(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.ConduitDatagram.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }

            // This runs after the loop, so the incident id is copied whatever order the
            // IncidentNetId and Object children arrive in. When no Object child was present,
            // nothing is set.
            if (m.Object != null)
                m.Object.IncidentId = m.IncidentNetId;

            return m;
        }
        /// <summary>
        /// Starts with the parser on the Object start tag and expects an element whose name
        /// contains "file", which holds the property elements. For example, "ImageFile" lowers to
        /// "imagefile", so FileFactory is asked for that type. That element's content is not read
        /// at that point, so the next NextTag descends into its children. The loop ends on the file
        /// element's end tag.
        /// </summary>
        private BaseFile ReadFileObject(XmlPullParser parser)
        {
            BaseFile obj = null;

            while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
            {
                var name = parser.GetName();

                // Only the first file-named element creates the object, and later ones fall
                // through to the checks below. Every property branch writes to obj, so the file
                // element has to precede them.
                if (obj == null && name != null && name.ToLowerInvariant().Contains("file"))
                {
                    obj = FileFactory.getInstance(name);
                }
                else if ("Identifier".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Identifier = Parser.ReadText(parser);
                }
                else if ("Location".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Location = Parser.ReadText(parser);
                }
                else if ("Timestamp".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // The timestamp is parsed with the invariant culture, so the same text reads
                    // alike whatever the machine's regional settings.
                    obj.Timestamp = DateTime.Parse(Parser.ReadText(parser), System.Globalization.CultureInfo.InvariantCulture);
                }
                else if ("SourceEndpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.SourceEndpointId = Parser.ReadText(parser);
                }
                else if ("Destination".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Destination = Parser.ReadText(parser);
                }
                else if ("Title".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Title = Parser.ReadText(parser);
                }
                else if ("Size".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Size = Parser.ReadText(parser);
                }
                else if ("Status".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Status = Parser.ReadText(parser);
                }
                else if ("Progress".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Progress = Parser.ReadText(parser);
                }
                else if ("DownloadState".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // The download state arrives as raw text, and its conversion is left to
                    // SetDownloadState.
                    obj.SetDownloadState(Parser.ReadText(parser));
                }
                else if ("Description".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    obj.Description = Parser.ReadText(parser);
                }
                else
                {
                    Parser.Skip(parser);
                }
            }
            // Steps from the file element's end tag to the Object end tag, matching where ReadText
            // leaves the parser after a simple child.
            parser.NextTag();
            return obj;
        }
    }
    public class ConduitDisassociateControlReader : IReader
    {
        /// <summary>
        /// Same pattern as the associate-control reader, checked against the
        /// ConduitDisassociateControl tag, with Conduit, IncidentNetId and Control copied as text.
        /// </summary>
        public IMessage Read(XmlPullParser parser)
        {
            var m = new ConduitDisassociateControl();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ConduitDisassociateControl.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    var name = parser.GetName();

                    if ("Conduit".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Conduit = Parser.ReadText(parser);
                    }
                    else if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("Control".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Control = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.ConduitDisassociateControl.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (IOException e)
            {
                throw new ServiceException(e);
            }

            return m;
        }
    }
    public class ConduitFlowStatusReader : IReader
    {
        /// <summary>
        /// The names below are written in lower camel case, but because matching ignores case,
        /// "Name" and "name" both fill Name. The four Tx/Rx values are passed as raw text to set
        /// methods, and turning that text into values is up to ConduitFlowStatus.
        /// </summary>
        public IMessage Read(XmlPullParser parser)
        {
            var m = new ConduitFlowStatus();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.ConduitFlowStatus.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    var name = parser.GetName();

                    if ("name".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Name = Parser.ReadText(parser);
                    }
                    else if ("incidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("endpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("conduit".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Conduit = Parser.ReadText(parser);
                    }
                    else if ("TxEnable".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.setTxEnable(Parser.ReadText(parser));
                    }
                    else if ("TxActive".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.setTxActive(Parser.ReadText(parser));
                    }
                    else if ("RxEnable".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.setRxEnable(Parser.ReadText(parser));
                    }
                    else if ("RxActive".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.setRxActive(Parser.ReadText(parser));
                    }
                    else if ("flowState".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.FlowState = Parser.ReadText(parser);
                    }
                    else if ("flow".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Flow = Parser.ReadText(parser);
                    }
                    else if ("type".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Type = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }
                // This runs only after the loop has met an end tag, and it confirms that tag is
                // ConduitFlowStatus.
                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.ConduitFlowStatus.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (IOException e)
            {
                throw new ServiceException(e);
            }

            return m;
        }
    }
}
