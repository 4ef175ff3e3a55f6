/*
 * Reads an UpdateIncidentNetMember element into a member message in one pass over its children.
 * Most values are stored as text. Type, secured, Controllable and Status go through setter
 * methods, DevCntrl through Parser.ReadDevCntrl and Attributes through Parser.ReadAttributeSet.
 * Channel is split into an id and a URL-decoded name. Malformed Channel text raises a
 * ServiceException that includes the text. XML or IO errors are wrapped the same way, and other
 * children are skipped.
 */
using System;
using System.Net;
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class UpdateIncidentNetMemberReader : IReader
    {
        /// <summary>
		/// Parses data of type <see cref="UpdateIncidentNetMember"/>. 
		/// </summary>
		/// <param name="parser"> XML parser. </param>
		/// <returns> Instance of <see cref="UpdateIncidentNetMember"/>. </returns>
        public IMessage Read(XmlPullParser parser)
        {
            UpdateIncidentNetMember state = new UpdateIncidentNetMember();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.UpdateIncidentNetMember.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("endpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("type".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.SetType(Parser.ReadText(parser));
                    }
                    else if ("agency".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.Agency = Parser.ReadText(parser);
                    }
                    else if ("name".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.Name = Parser.ReadText(parser);
                    }
                    else if ("iconIndex".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.IconIndex = Parser.ReadText(parser);
                    }
                    else if ("secured".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.SetSecured(Parser.ReadText(parser));
                    }
                    else if ("Controllable".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.SetControllable(Parser.ReadText(parser));
                    }
                    else if ("Capability".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.Capability = Parser.ReadText(parser);

                    }
                    else if ("CallSign".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        state.Callsign = Parser.ReadText(parser);

                    }
                    else if ("DevCntrl".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        // DevControls takes whatever ReadDevCntrl returns for this child,
                        // replacing any earlier value if DevCntrl repeats.
                        state.DevControls = Parser.ReadDevCntrl(parser);

                    }
                    else if ("Status".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
						state.SetStatus(Parser.ReadText(parser));

					}
					else if ("UsesConduit".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						state.UsesConduit = Parser.ReadText(parser);

					}
					else if ("Channel".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						String text = Parser.ReadText(parser);
						try
						{
							// For "12:Dispatch%20A" this gives ChannelID "12" and ChannelName
							// "Dispatch A". Text with more colons, such as "3:a:b", uses only "a"
							// as the name.
							String[] kvp = text.Split(':');
							// ChannelID is set before kvp[1] is read, so text with no colon stores
							// the new ID first. The out-of-range index then throws, and the catch
							// below raises ServiceException.
							state.ChannelID = kvp[0];
							state.ChannelName = WebUtility.UrlDecode(kvp[1]);
						}
						catch (Exception ex)
						{
							// This ServiceException is thrown outside the inner try, and the outer
							// catches handle only XmlException and IOException, so it reaches the
							// caller as is.
							throw new ServiceException("Failed to parse channel in UpdateIncidentNetMemberReader: " + text, ex);
						}
					}
					else if ("Location".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						state.Location = Parser.ReadText(parser);
					}
					else if ("Attributes".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// The message itself is passed in and no result is kept, so attributes
						// land on it through that argument.
						Parser.ReadAttributeSet(state, parser);
					} 
					else
					{
						Parser.Skip(parser);
					}
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.UpdateIncidentNetMember.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return state;
        }
    }
}
