/*
 * Static helpers that turn XML read by an XmlPullParser into message objects. getReaderInstance
 * maps an element name to a fresh IReader for that message type, and the Read* methods parse
 * shared sub-elements: Options, Attributes, Conduit and DevCntrl. Each element reader is entered
 * positioned on its start tag. It loops on NextTag until it reaches an end tag, dispatches known
 * child names ignoring case, and passes any other child to Skip. It finishes positioned on its own
 * end tag, so the calling loop's next NextTag reaches the following sibling. ReadText and Skip are
 * the primitives that keep this cursor contract.
 */
using System;
using System.Text;
using System.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Parser.Readers;
using Selmenex.Commons.Session;
using Selmenex.Commons.Data;
using System.Collections.Generic;

namespace Selmenex.Commons.Xml.Parser
{
    public static class Parser
    {
        /// <summary>
        /// Element names used both in Require checks and, ignoring case, in the child-name
        /// comparisons below.
        /// </summary>
        private static readonly string ATTRIBUTES      = "Attributes";
        private static readonly string ATTRIBUTE_SET   = "Attr";
        private static readonly string OPTIONS         = "Options";

        /// <summary>
        /// The name is parsed into MessageType ignoring case, so "challenge" selects a new
        /// ChallengeReader. A name matching no enum member throws UnfoundReaderTypeException.
        /// Enum.TryParse also accepts numeric strings, and a number that matches none of the listed
        /// cases reaches the default branch.
        /// </summary>
        public static IReader getReaderInstance(string name) {
			MessageType type;
			if (!MessageType.TryParse(name, true, out type))
				throw new UnfoundReaderTypeException("no match for name " + name);

			switch (type) 
			{
			case MessageType.AcceptInvitation:
                return new AcceptInvitationReader();
			case MessageType.Challenge:
				return new ChallengeReader();
            case MessageType.ChallengeResponse:
                return new ChallengeResponseReader();
            case MessageType.ConduitAssociateControl:
                return new ConduitAssociateControlReader();
            case MessageType.ConduitDisassociateControl:
                return new ConduitDisassociateControlReader();
            case MessageType.ConduitControlAssociationStatus:
                return new ConduitControlAssociationStatusReader();
            case MessageType.ConduitDatagram:
                return new ConduitDatagramReader();
            case MessageType.ConduitFlowStatus:
                return new ConduitFlowStatusReader();
            case MessageType.Connect:
                return new ConnectReader();
			case MessageType.CreateGlobalConduit:
                return new CreateGlobalConduitReader();
			case MessageType.CreateIncidentNet:
                return new CreateIncidentNetReader();
			case MessageType.CreateIncidentNetConduit:
                return new CreateIncidentNetConduitReader();
            case MessageType.DatabaseTransferBegin:
                return new DatabaseTransferBeginReader();
            case MessageType.DatabaseTransferComplete:
                return new DatabaseTransferCompleteReader();
			case MessageType.DefineEndpoint:
                return new DefineEndpointReader();
			case MessageType.DefineIncidentNet:
                return new DefineIncidentNetReader();
			case MessageType.DeleteIncidentNetConduit:
                return new DeleteIncidentNetConduitReader();
			case MessageType.Disconnect:
                return new DisconnectReader();
			case MessageType.InviteMember:
                return new InviteMemberReader();
			case MessageType.KeepAliveRequest:
                return new KeepAliveRequestReader();
			case MessageType.KeepAliveResponse:
                return new KeepAliveResponseReader();
			case MessageType.MoveMember:
                return new MoveMemberReader();
			case MessageType.RegisteredExtApp:
                return new RegisteredExtAppReader();
			case MessageType.RemoveEndpoint:
                return new RemoveEndpointReader();
			case MessageType.RemoveIncidentNetConduit:
                return new RemoveIncidentNetConduitReader();
			case MessageType.RemoveIncidentNetMember:
                return new RemoveIncidentNetMemberReader();
			case MessageType.RemoveIncidentNet:
                return new RemoveIncidentNetReader();
			case MessageType.RemoveMember:
                return new RemoveMemberReader();
			case MessageType.RejectInvitation:
                return new RejectInvitationReader();
			case MessageType.ReportEndpoint:
                return new ReportEndpointReader();
			case MessageType.RequestExternalChannelSelection:
                return new RequestExternalChannelSelectionReader();
			case MessageType.Response:
				return new ResponseReader();
			case MessageType.SelectExternalChannel:
				return new SelectExternalChannelReader();
			case MessageType.SendDTMFDigits:
				return new SendDtmfDigitReader();
			case MessageType.UpdateIncidentNetConduit:
                return new UpdateIncidentNetConduitReader();
			case MessageType.UpdateIncidentNetMember:
                return new UpdateIncidentNetMemberReader();
            case MessageType.UpdateEndpoint:
                return new UpdateEndpointReader();
			case MessageType.UserMessage:
                return new UserMessageReader();
			// Reached by enum members that have no reader listed above.
			default:
                throw new UnfoundReaderTypeException("unimplemented node name: " + name);
			}
        }

        /// <summary>
        /// Expects the parser to be on an element's start tag and advances one event. For text
        /// content, it returns the text and NextTag moves to the element's end tag. If the first
        /// content is a child element, Skip returns that subtree as markup and NextTag steps to the
        /// following tag. Anything else returns string.Empty and leaves the parser where Next put
        /// it; for an empty element such as &lt;Nonce&gt;&lt;/Nonce&gt; that is the element's own
        /// end tag.
        /// </summary>
        public static string ReadText(XmlPullParser parser) {
            string result = string.Empty;
            XmlPullParser.NodeType next = parser.Next();
            if ( next == XmlPullParser.NodeType.Text ) {
                result = parser.GetText();
                parser.NextTag();
            }
            else if ( next == XmlPullParser.NodeType.StartTag ) {
                result = Skip(parser);
                parser.NextTag();
            }
            return result;
        }

        /**
         * Skips sub tags and their children of the current START_TAG and returns them as text.
         *
         * If the current event is not START_TAG then InvalidOperationException is thrown.  When parser
         * returns from this method the current event is the matching END_TAG.
         *
         * @param parser The parser being used to parse
         */
        public static string Skip(XmlPullParser parser) {
            if ( parser.GetEventType() != XmlPullParser.NodeType.StartTag ) {
                throw new InvalidOperationException();
            }

			// Only element names are written back, so attributes are dropped: <a x="1">t</a> comes
			// back as <a>t</a>.
			var xml = new StringBuilder("<" + parser.GetName() + ">");

            // depth counts the elements still open, starting with the one being skipped. For
            // <A><B>t</B></A>, B's start tag raises it to 2, </B> lowers it to 1 and </A> to 0,
            // which ends the loop with the parser on </A>. The result is "<A><B>t</B></A>".
            int depth = 1;
            while ( depth != 0 ) {
                if ( parser.GetDepth() > 3 ) {
                    // force read - should cause the parser to read the text
                    //  so we can get the string
                    parser.GetText();
                }

                XmlPullParser.NodeType type = parser.Next();
                // Event types other than start tag, end tag and text fall through without being
                // recorded.
                switch ( type ) {
                    case XmlPullParser.NodeType.EndTag:
                        xml.Append("</" + parser.GetName() + ">");
                        depth--;
                        break;
                    case XmlPullParser.NodeType.StartTag:
                        xml.Append("<" + parser.GetName() + ">");
                        depth++;
                        break;
                    case XmlPullParser.NodeType.Text:
                        var text = parser.GetText();
                        if ( text != null ) {
                            xml.Append(text);
                        }
                        break;
                }
            }

            return xml.ToString();
        }

        /// <summary>
        /// Only VideoSetupProtocol is recognised. If it appears more than once, the last value
        /// wins, and an Options element without it leaves the property at its default.
        /// </summary>
        public static Options ReadOptions(XmlPullParser parser) {
            parser.Require(XmlPullParser.NodeType.StartTag, OPTIONS);
            var set = new Options();
            while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                var attr = parser.GetName();
                if ( attr.Equals("VideoSetupProtocol", StringComparison.OrdinalIgnoreCase) ) {
                    set.VideoSetupProtocol = ReadText(parser);
                }
                else {
                    // skip unknown tags
                    Skip(parser);
                }
            }
            parser.Require(XmlPullParser.NodeType.EndTag, OPTIONS);
            return set;
        }

        /// <summary>
        /// Reads the Attributes block, then copies the values looked up for GeoCoords and DnD onto
        /// the endpoint. The full set is still returned so callers can read other attributes.
        /// </summary>
        public static AttributeSet ReadAttributeSet(Endpoint endpoint, XmlPullParser parser) {
            var set = ReadAttributeSet(parser);
            endpoint.Location = set.getAttribute("GeoCoords");
            endpoint.setDoNotDisturb(set.getAttribute("DnD"));
            return set;
        }

        /// <summary>
        /// Does the same as the Endpoint overload but for an incident member, whose setter is named
        /// SetDoNotDisturb.
        /// </summary>
        public static AttributeSet ReadAttributeSet(IncidentMember member, XmlPullParser parser) {
            var set = ReadAttributeSet(parser);
            member.Location = set.getAttribute("GeoCoords");
            member.SetDoNotDisturb(set.getAttribute("DnD"));
            return set;
        }

        /// <summary>
        /// A registered external app takes only the GeoCoords location, and no DnD value is
        /// applied.
        /// </summary>
        public static AttributeSet ReadAttributeSet(RegisteredExtApp endpoint, XmlPullParser parser) {
            var set = ReadAttributeSet(parser);
            endpoint.Location = set.getAttribute("GeoCoords");
            return set;
        }

        /// <summary>
        /// Fills Flow, Name and Type from the child text. Each child may be missing or repeated,
        /// and a repeat overwrites the earlier value.
        /// </summary>
        public static Conduit ReadConduit(XmlPullParser parser) {
            parser.Require(XmlPullParser.NodeType.StartTag, "Conduit");
            var conduit = new Conduit();
            while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                var name = parser.GetName();
                if ( "Flow".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                    conduit.Flow = ReadText(parser);
                }
                else if ( "Name".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
					conduit.Name = ReadText(parser);
                }
                else if ( "Type".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
					conduit.Type = ReadText(parser);
                }
                else {
                    // skip unknown tags
                    Skip(parser);
                }
            }
            parser.Require(XmlPullParser.NodeType.EndTag, "Conduit");
            return conduit;
        }

        /// <summary>
        /// Builds one BinaryControl per BinaryCntrl child, in document order, and skips other child
        /// kinds. A DevCntrl that is empty or holds only unknown children yields an empty list.
        /// </summary>
        public static List<IDevControl> ReadDevCntrl(XmlPullParser parser) {
            parser.Require(XmlPullParser.NodeType.StartTag, "DevCntrl");
            var list = new List<IDevControl>();
            while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                var name = parser.GetName();
                if ( "BinaryCntrl".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                    parser.Require(XmlPullParser.NodeType.StartTag, "BinaryCntrl");
                    var control = new BinaryControl();
                    while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                        name = parser.GetName();
                        if ( "Name".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                            control.Name = ReadText(parser);
                        }
                        else if ( "Val".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                            control.Val = ReadText(parser);
                        }
                        else {
                            // skip unknown tags
                            Skip(parser);
                        }
                    }
                    list.Add(control);
                    parser.Require(XmlPullParser.NodeType.EndTag, "BinaryCntrl");
                }
                else {
                    // skip unknown tags
                    Skip(parser);
                }
            }
            parser.Require(XmlPullParser.NodeType.EndTag, "DevCntrl");
            return list;
        }

        /// <summary>
        /// Each Attr child becomes one addAttribute call. A missing Name or Val leaves that part
        /// null and the pair is still added, so
        /// &lt;Attr&gt;&lt;Name&gt;DnD&lt;/Name&gt;&lt;/Attr&gt; adds ("DnD", null).
        /// </summary>
        private static AttributeSet ReadAttributeSet(XmlPullParser parser) {
            parser.Require(XmlPullParser.NodeType.StartTag, ATTRIBUTES);
            var set = new AttributeSet();
            while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                var name = parser.GetName();
                if ( ATTRIBUTE_SET.Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                    parser.Require(XmlPullParser.NodeType.StartTag, ATTRIBUTE_SET);
                    // Reset for every Attr so values from the previous pair never carry over.
                    string attributeName  = null;
                    string attributeValue = null;
                    while ( parser.NextTag() != XmlPullParser.NodeType.EndTag ) {
                        name = parser.GetName();

                        if ( "Name".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                            attributeName = ReadText(parser);
                        }
                        else if ( "Val".Equals(name, StringComparison.OrdinalIgnoreCase) ) {
                            attributeValue = ReadText(parser);
                        }
                        else {
                            // skip unknown tags
                            Skip(parser);
                        }
                    }
                    set.addAttribute(attributeName, attributeValue);
                    parser.Require(XmlPullParser.NodeType.EndTag, ATTRIBUTE_SET);
                }
                else {
                    // skip unknown tags
                    Skip(parser);
                }
            }
            parser.Require(XmlPullParser.NodeType.EndTag, ATTRIBUTES);
            return set;
        }
    }
}
