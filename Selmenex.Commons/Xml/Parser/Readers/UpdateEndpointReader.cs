/*
 * Reads an UpdateEndpoint element into an UpdateEndpoint message in one pass over its children.
 * Most values are copied as text. Secured, Controllable and Status are handed as raw strings to
 * setter methods on the message, and Attributes goes to Parser.ReadAttributeSet together with the
 * message itself. Names match regardless of case and unmatched children are skipped. XmlException
 * or IOException is rewrapped as ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class UpdateEndpointReader : IReader
    {
        /// <summary>
		/// Parses data of type <see cref="UpdateEndpoint"/>. 
		/// </summary>
		/// <param name="parser"> XML parser. </param>
		/// <returns> Instance of <see cref="UpdateEndpoint"/>. </returns>
        public IMessage Read(XmlPullParser parser)
        {
            UpdateEndpoint state = new UpdateEndpoint();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.UpdateEndpoint.ToString());

                // Every literal below is distinct even when case is ignored, so at most one branch
                // applies to each child and the order of the branches does not change the result.
                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    if ("endpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.EndpointId = Parser.ReadText(parser);

                    }
                    else if ("name".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.Name = Parser.ReadText(parser);

                    }
                    else if ("iconIndex".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.IconIndex = Parser.ReadText(parser);

                    }
                    else if ("secured".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The text is passed to setSecured rather than assigned, so any conversion
                        // of it happens in the message class, not in this reader.
                        state.setSecured(Parser.ReadText(parser));

                    }
                    else if ("Controllable".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.setControllable(Parser.ReadText(parser));

                    }
                    else if ("CommunityNameList".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // CommunityNameList is stored as one string; no splitting into names is
                        // done here.
                        state.CommunityNameList = Parser.ReadText(parser);

                    }
                    else if ("Capability".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.Capability = Parser.ReadText(parser);

                    }
                    else if ("GroupId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.GroupId = Parser.ReadText(parser);

                    }
                    else if ("GroupName".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        state.GroupName = Parser.ReadText(parser);

					} 
					else if ("Status".Equals(name, System.StringComparison.OrdinalIgnoreCase)) 
					{
						state.setStatus(Parser.ReadText(parser));

					} 
					else if ("Location".Equals(name, System.StringComparison.OrdinalIgnoreCase)) 
					{
						state.Location = Parser.ReadText(parser);

                    }
                    else if ("Attributes".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadAttributeSet gets the message rather than returning a value, so
                        // attributes reach it through that argument. A second Attributes child
                        // would call it again on the same object.
                        Parser.ReadAttributeSet(state, parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.UpdateEndpoint.ToString());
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
