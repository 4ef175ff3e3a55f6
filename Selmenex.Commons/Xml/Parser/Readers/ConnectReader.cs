/*
 * Turns XML messages for connecting, disconnecting, keep-alives, database transfer markers,
 * endpoint and incident net definitions, and conduit creation and deletion into message objects.
 * Every reader follows one pattern. It requires the message start tag and loops NextTag until an
 * end tag, copying known children onto the new message by case-insensitive name and skipping
 * unknown ones. It then requires the matching end tag, and XML or I/O errors are rethrown as
 * ServiceException. Some fields go through set methods or Parser helpers instead of plain
 * assignment, and four readers keep no child content at all.
 */
using System;
using System.IO;
using System.Xml;
using Selmenex.Commons.Data;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Xml.Parser.Readers
{
	public class ConnectReader : IReader
	{
		/// <summary>
		/// The parser must be on the Connect start tag and ends on its end tag. Children may appear
		/// in any order, and a repeated child keeps its last value.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new Connect();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.Connect.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("Username".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Username = Parser.ReadText(parser);
					}
					else if ("CallSign".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.CallSign = Parser.ReadText(parser);
					}
                    else if ("RequestedCapabilities".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.RequestedCapabilities = Parser.ReadText(parser);
                    }
                    else if ("Options".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// Options can hold nested content, so it goes through ReadOptions. Like
						// ReadText, that helper has to consume the element through its end tag, or
						// the loop's next NextTag would stop inside it.
						m.Options = Parser.ReadOptions(parser);
					}
					else if ("ApiVersion".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.ApiVersion = Parser.ReadText(parser);
					}
					else
					{
						// Unrecognised children, including misspelt known ones, are skipped
						// without error, so the matching property is simply left unset.
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.Connect.ToString());
			}
			catch (XmlException e)
			{
				// Callers of every reader see XML and stream failures as ServiceException,
				// constructed from the caught exception.
				throw new ServiceException(e);
			}
			catch (IOException e)
			{
				throw new ServiceException(e);
			}

			return m;
		}
	}
	public class CreateGlobalConduitReader : IReader
	{
		/// <summary>
		/// Reads Name, Type and Flow as plain text. No incident net id is read here, which sets it
		/// apart from CreateIncidentNetConduitReader.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new CreateGlobalConduit();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.CreateGlobalConduit.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("Name".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Name = Parser.ReadText(parser);
					}
					else if ("Type".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Type = Parser.ReadText(parser);
					}
					else if ("Flow".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Flow = Parser.ReadText(parser);
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.CreateGlobalConduit.ToString());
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
	public class CreateIncidentNetConduitReader : IReader
	{
		/// <summary>
		/// Reads IncidentNetId, Name, Type and Description as text. Any other child, such as a Flow
		/// element, is skipped.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new CreateIncidentNetConduit();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.CreateIncidentNetConduit.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.IncidentNetId = Parser.ReadText(parser);
					}
					else if ("Name".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Name = Parser.ReadText(parser);
					}
					else if ("Type".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Type = Parser.ReadText(parser);
					}
					else if ("Description".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Description = Parser.ReadText(parser);
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.CreateIncidentNetConduit.ToString());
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
	public class CreateIncidentNetReader : IReader
	{
		public IMessage Read(XmlPullParser parser)
		{
			var m = new CreateIncidentNet();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.CreateIncidentNet.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					// The XML child is called Name, but it fills IncidentNetName on the message.
					if ("Name".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.IncidentNetName = Parser.ReadText(parser);
					}
					else if ("Secured".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// Secured and Talkgroup are passed on as raw text, and CreateIncidentNet's
						// set methods own the conversion.
						m.setSecure(Parser.ReadText(parser));
					}
					else if ("Location".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Location = Parser.ReadText(parser);
					}
					else if ("Talkgroup".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setTalkgroup(Parser.ReadText(parser));
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.CreateIncidentNet.ToString());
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
	public class DatabaseTransferBeginReader : IReader
	{
		/// <summary>
		/// The message carries no fields, so every child is skipped. Only the start and end tag
		/// names are checked, and any content is discarded.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new DatabaseTransferBegin();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.DatabaseTransferBegin.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					Parser.Skip(parser);
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.DatabaseTransferBegin.ToString());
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
	public class DatabaseTransferCompleteReader : IReader
	{
		/// <summary>
		/// Same as the transfer-begin reader, checked against the DatabaseTransferComplete tag.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new DatabaseTransferComplete();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.DatabaseTransferComplete.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					Parser.Skip(parser);
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.DatabaseTransferComplete.ToString());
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
	public class DefineEndpointReader : IReader
	{
		/// <summary>
		/// Most children are copied as text. Type, Status, Secured and Controllable go through set
		/// methods that own their conversion.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new DefineEndpoint();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.DefineEndpoint.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("EndpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.EndpointId = Parser.ReadText(parser);
					}
					else if ("Type".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setType(Parser.ReadText(parser));
					}
					else if ("Agency".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Agency = Parser.ReadText(parser);
					}
					else if ("Name".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Name = Parser.ReadText(parser);
					}
					else if ("Status".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setStatus(Parser.ReadText(parser));
					}
					else if ("IconIndex".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.IconIndex = Parser.ReadText(parser);
					}
					else if ("Secured".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setSecured(Parser.ReadText(parser));
					}
					else if ("Controllable".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setControllable(Parser.ReadText(parser));
					}
					else if ("Capability".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Capability = Parser.ReadText(parser);
					}
					else if ("GroupId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.GroupId = Parser.ReadText(parser);
					}
					else if ("GroupName".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.GroupName = Parser.ReadText(parser);
                    }
                    else if ("Location".Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        m.Location = Parser.ReadText(parser);
                    }
					else if ("CommunityNameList".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.CommunityNameList = Parser.ReadText(parser);
					}
					else if ("Attributes".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// ReadAttributeSet writes straight into m instead of returning a value,
						// and it is handed the parser on the Attributes start tag. Like the other
						// helpers, it must leave the parser on that element's end tag.
						Parser.ReadAttributeSet(m, parser);
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.DefineEndpoint.ToString());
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
	public class DefineIncidentNetReader : IReader
	{
		/// <summary>
		/// Both tag checks use the message's own getMessageType instead of a MessageType constant,
		/// so the start and end checks always agree with each other.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new DefineIncidentNet();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, m.getMessageType().ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.IncidentNetId = Parser.ReadText(parser);
					}
					else if ("Agency".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Agency = Parser.ReadText(parser);
					}
					else if ("EndpointName".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.EndpointName = Parser.ReadText(parser);
					}
					else if ("IncidentNetName".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// Only the incident net name is URL-decoded. For example, "Fire%20North+2"
						// becomes "Fire North 2", while the other text fields are kept as
						// received.
						m.IncidentNetName = System.Net.WebUtility.UrlDecode(Parser.ReadText(parser));
					}
					else if ("Secure".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setSecure(Parser.ReadText(parser));
					}
					else if ("Location".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Location = Parser.ReadText(parser);
					}
					else if ("Conduit".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// Each Conduit child appends one entry, so conduits build up in document
						// order and duplicates are kept. Conduits must already exist on a new
						// DefineIncidentNet.
						m.Conduits.Add(Parser.ReadConduit(parser));
					}
					else if ("Member".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						// Member is a single text property, so when several Member children
						// arrive, only the last one's text remains.
						m.Member = Parser.ReadText(parser);
					}
					else if ("Talkgroup".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.setTalkgroup(Parser.ReadText(parser));
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, m.getMessageType().ToString());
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
	public class DeleteIncidentNetConduitReader : IReader
	{
		/// <summary>
		/// Reads only IncidentNetId and Name, and every other child is skipped.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new DeleteIncidentNetConduit();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.DeleteIncidentNetConduit.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.IncidentNetId = Parser.ReadText(parser);
					}
					else if ("Name".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Name = Parser.ReadText(parser);
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.DeleteIncidentNetConduit.ToString());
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
	public class DisconnectReader : IReader
	{
		/// <summary>
		/// Cause is the only child that is kept. A Disconnect with no Cause child leaves Cause at
		/// the message's initial value.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new Disconnect();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.Disconnect.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("Cause".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Cause = Parser.ReadText(parser);
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.Disconnect.ToString());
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
	public class InviteMemberReader : IReader
	{
		/// <summary>
		/// Copies EndpointId, IncidentNetId, InvitingEndpointId and Destination as text, with the
		/// last occurrence of each winning.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new InviteMember();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.InviteMember.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					var name = parser.GetName();

					if ("EndpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.EndpointId = Parser.ReadText(parser);
					}
					else if ("IncidentNetId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.IncidentNetId = Parser.ReadText(parser);
					}
					else if ("InvitingEndpointId".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.InvitingEndpointId = Parser.ReadText(parser);
					}
					else if ("Destination".Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						m.Destination = Parser.ReadText(parser);
					}
					else
					{
						Parser.Skip(parser);
					}
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.InviteMember.ToString());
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
	public class KeepAliveRequestReader : IReader
	{
		/// <summary>
		/// Like the database transfer readers, this reader only checks the KeepAliveRequest tags
		/// and discards any children.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new KeepAliveRequest();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.KeepAliveRequest.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					Parser.Skip(parser);
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.KeepAliveRequest.ToString());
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
	public class KeepAliveResponseReader : IReader
	{
		/// <summary>
		/// It only checks the KeepAliveResponse start and end tags, and every child element is
		/// skipped.
		/// </summary>
		public IMessage Read(XmlPullParser parser)
		{
			var m = new KeepAliveResponse();

			try
			{
				parser.Require(XmlPullParser.NodeType.StartTag, MessageType.KeepAliveResponse.ToString());

				while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
				{
					Parser.Skip(parser);
				}

				parser.Require(XmlPullParser.NodeType.EndTag, MessageType.KeepAliveResponse.ToString());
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
