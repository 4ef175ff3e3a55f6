/*
 * Message classes exchanged as IMessage objects, each naming its kind through getMessageType so
 * that a receiver can tell them apart. Most of them have value semantics: Equals compares every
 * property with null-safe comparisons, and GetHashCode folds the same properties with the
 * multiply-by-31 scheme. Several messages reuse a data class (Endpoint, Incident, IncidentMember,
 * RemoveIncidentMember). They add only a type check to Equals and, in some cases, the message type
 * to the hash. DeviceControlRequest writes its own XML but refuses to read it, and
 * UpdateIncidentNetConduit can be filled from a database row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Xml.Message
{
    /// <summary>
    /// Asks for a device control to be applied to an endpoint in an incident net. Because it
    /// implements IXmlSerializable, an XmlSerializer calls WriteXml instead of mapping the
    /// properties itself, so a new property reaches the XML only if WriteXml is extended.
    /// </summary>
    [XmlRoot]
    public class DeviceControlRequest : IMessage, Marshall.IEpswMarshallable, IXmlSerializable
    {
        public string IncidentNetId { get; set; }
        public string EndpointId { get; set; }
        public Data.IDevControl DevCntrl { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is DeviceControlRequest that)) return false;

            // For each of the three properties, both sides must be null or equal; a null on one
            // side and a value on the other returns false.
            if (IncidentNetId != null ? !IncidentNetId.Equals(that.IncidentNetId) : that.IncidentNetId != null)
                return false;
            if (EndpointId != null ? !EndpointId.Equals(that.EndpointId) : that.EndpointId != null) return false;
            // The control comparison is handed to the control object's own Equals.
            return DevCntrl != null ? DevCntrl.Equals(that.DevCntrl) : that.DevCntrl == null;

        }

        public override int GetHashCode()
        {
            // With IncidentNetId hashing to 2, EndpointId to 3 and DevCntrl null, the result is
            // (2*31+3)*31+0 = 2015; each null part contributes 0.
            var result = IncidentNetId?.GetHashCode() ?? 0;
            result = 31 * result + (EndpointId?.GetHashCode() ?? 0);
            result = 31 * result + (DevCntrl?.GetHashCode() ?? 0);
            return result;
        }

        public override string ToString()
        {
            return "DeviceControlRequest{" +
                   "IncidentNetId='" + IncidentNetId + '\'' +
                   ", EndpointId='" + EndpointId + '\'' +
                   ", DevControl=" + DevCntrl +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.DeviceControlRequest;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null follows the IXmlSerializable convention of providing no inline
            // schema.
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Reading is rejected outright, so this message can be written as XML but an
            // XmlSerializer throws NotSupportedException when asked to read one.
            throw new System.NotSupportedException();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Null or empty identifiers are left out, not written as empty elements, so a reader
            // sees them as absent in both cases.
            if (!string.IsNullOrEmpty(IncidentNetId)) writer.WriteElementString(nameof(IncidentNetId), IncidentNetId);
            if (!string.IsNullOrEmpty(EndpointId)) writer.WriteElementString(nameof(EndpointId), EndpointId);

            if (DevCntrl != null)
            {
                // The control's element is named after its DevControlType value, so a binary
                // control becomes <BINARY_CONTROL>…</BINARY_CONTROL>.
                writer.WriteStartElement(DevCntrl.Type.ToString());
                // The cast to BinaryControl is made only when Type says BINARY_CONTROL; for any
                // other type the element is written with no content.
                if (DevCntrl.Type == DevControlType.BINARY_CONTROL) ((BinaryControl)DevCntrl).WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Carries only a free-text Cause. With no name given, [XmlRoot] makes the root element take
    /// the class name.
    /// </summary>
    [XmlRoot]
    public class Disconnect : IMessage, Marshall.IEpswMarshallable
    {
        /// <returns> Description of reasoning behind disconnect. </returns>
        public string Cause { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is Disconnect that)) return false;
            // string.Equals is null-safe, so two instances with null causes are equal, and both
            // hash to 0.
            return string.Equals(Cause, that.Cause);
        }

        public override int GetHashCode()
        {
            return Cause?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return "Disconnect{" +
                   "cause='" + Cause + '\'' +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.Disconnect;
        }
    }

    /// <summary>
    /// Invites an endpoint into an incident net over the channel named in Destination. All four
    /// strings take part in equality, so the same invitation over a different channel is a
    /// different message.
    /// </summary>
    [XmlRoot]
    public class InviteMember : IMessage, Marshall.IEpswMarshallable
    {
        /// <returns> The Id of the endpoint to be invited. </returns>
        public string EndpointId { get; set; }

        /// <returns> The Id of the incident net that the member is to join. </returns>
        public string IncidentNetId { get; set; }

        /// <returns> The Id of the member's endpoint that originated the invitation. </returns>
        public string InvitingEndpointId { get; set; }

        /// <returns> The channel on which to invite: call | chat | videoBridge | nexus | messaging | push. </returns>
        public string Destination { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is InviteMember that)) return false;
            return string.Equals(EndpointId, that.EndpointId) && string.Equals(IncidentNetId, that.IncidentNetId) &&
                   string.Equals(InvitingEndpointId, that.InvitingEndpointId) &&
                   string.Equals(Destination, that.Destination);
        }

        public override int GetHashCode()
        {
            // Fields are folded in declaration order, each scaled by a different power of 31
            // (31^3, 31^2, 31, 1). Swapping the values of EndpointId and InvitingEndpointId
            // therefore generally changes the hash.
            var result = EndpointId != null ? EndpointId.GetHashCode() : 0;
            result = 31 * result + (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (InvitingEndpointId != null ? InvitingEndpointId.GetHashCode() : 0);
            result = 31 * result + (Destination != null ? Destination.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "InviteMember{" +
                   $"endpointId='{EndpointId}', " +
                   $"incidentNetId='{IncidentNetId}', " +
                   $"invitingEndpointId'{InvitingEndpointId}', " +
                   $"destination'{Destination}'" +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.InviteMember;
        }
    }

    /// <summary>
    /// Has no properties and overrides neither Equals nor GetHashCode, so two instances are equal
    /// only when they are the same object; the type alone carries the meaning.
    /// </summary>
    [XmlRoot]
    public class KeepAliveRequest : IMessage, Marshall.IEpswMarshallable
    {
        public MessageType getMessageType()
        {
            return MessageType.KeepAliveRequest;
        }
    }

    /// <summary>
    /// Same shape as KeepAliveRequest and also compared by reference; it differs only in the
    /// MessageType it reports.
    /// </summary>
    [XmlRoot]
    public class KeepAliveResponse : IMessage, Marshall.IEpswMarshallable
    {
        public MessageType getMessageType()
        {
            return MessageType.KeepAliveResponse;
        }
    }

    [XmlRoot]
    public class MoveMember : IMessage, Marshall.IEpswMarshallable
    {
        public string DestinationIncident { get; set; }
        public string EndpointId { get; set; }

        /// <summary>
        /// In XML this property appears as SourceIncidentNetId, so renaming the C# property leaves
        /// the element name unchanged, while removing the attribute would change it.
        /// </summary>
        [XmlElement(ElementName = "SourceIncidentNetId")]
        public string SourceIncident { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is MoveMember that)) return false;
            return string.Equals(DestinationIncident, that.DestinationIncident) &&
                   string.Equals(EndpointId, that.EndpointId) && string.Equals(SourceIncident, that.SourceIncident);
        }

        public override int GetHashCode()
        {
            var result = DestinationIncident != null ? DestinationIncident.GetHashCode() : 0;
            result = 31 * result + (EndpointId != null ? EndpointId.GetHashCode() : 0);
            result = 31 * result + (SourceIncident != null ? SourceIncident.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "MoveMember{" +
                   $"DestinationIncident='{DestinationIncident}'" +
                   $", EndpointId='{EndpointId}'" +
                   $", SourceIncident='{SourceIncident}'" +
                   "}";
        }

        public MessageType getMessageType()
        {
            return MessageType.MoveMember;
        }
    }

    /// <summary>
    /// Not an IMessage itself. It is nested in RegisteredExtApp, whose Equals and GetHashCode call
    /// into this class's overrides.
    /// </summary>
    public class Options
    {
        /// <returns> The video-conferencing protocol to use for device setup of this extapp. </returns>
        public string VideoSetupProtocol { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is Options options)) return false;
            return string.Equals(VideoSetupProtocol, options.VideoSetupProtocol);
        }

        public override int GetHashCode()
        {
            return VideoSetupProtocol != null ? VideoSetupProtocol.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return "Options{" +
                   "VideoSetupProtocol='" + VideoSetupProtocol + '\'' +
                   '}';
        }
    }

    /// <summary>
    /// Describes a registered external app. It also serves as IEndpointSessionData, with Id
    /// doubling as the endpoint id through the EndpointId alias.
    /// </summary>
    public class RegisteredExtApp : IMessage , IEndpointSessionData
    {
        /// <returns> Id of the registered external extapp. </returns>
        public string Id { get; set; }

// ReSharper disable once InconsistentNaming
public string EndpointId => Id;

public string Type { get; set; }
        public string Agency { get; set; }
        public string Name { get; set; }
        public uint? KeepAliveWait { get; set; }
        public uint? KeepAliveTimeout { get; set; }
        public string Controls { get; set; }
        public string AllowedCapabilities { get; set; }
        public string ApiVersion { get; set; }
        public string Location { get; set; }
        public Options Options { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is RegisteredExtApp extApp)) return false;
            // The comparison goes through EndpointId, which simply returns Id. The two nullable
            // uint fields use lifted ==, so null equals null but never equals 0. Options is
            // compared by value through Options.Equals.
            return EndpointId == extApp.EndpointId &&
                   Type == extApp.Type &&
                   Agency == extApp.Agency &&
                   Name == extApp.Name &&
                   KeepAliveWait == extApp.KeepAliveWait &&
                   KeepAliveTimeout == extApp.KeepAliveTimeout &&
                   Controls == extApp.Controls &&
                   AllowedCapabilities == extApp.AllowedCapabilities &&
                   ApiVersion == extApp.ApiVersion &&
                   Location == extApp.Location &&
                   (Options != null ? Options.Equals(extApp.Options) : extApp.Options == null);
        }

        public override int GetHashCode()
        {
            var result = EndpointId != null ? EndpointId.GetHashCode() : 0;
            result = 31 * result + (Type != null ? Type.GetHashCode() : 0);
            result = 31 * result + (Agency != null ? Agency.GetHashCode() : 0);
            result = 31 * result + (Name != null ? Name.GetHashCode() : 0);
            // Nullable GetHashCode gives 0 when no value is set, so an unset KeepAliveWait and a
            // KeepAliveWait of 0 both contribute 0. That is allowed, because only equal objects
            // must share a hash.
            result = 31 * result + KeepAliveWait.GetHashCode();
            result = 31 * result + KeepAliveTimeout.GetHashCode();
            result = 31 * result + (Controls != null ? Controls.GetHashCode() : 0);
            result = 31 * result + (AllowedCapabilities != null ? AllowedCapabilities.GetHashCode() : 0);
            result = 31 * result + (ApiVersion != null ? ApiVersion.GetHashCode() : 0);
            result = 31 * result + (Options != null ? Options.GetHashCode() : 0);
            result = 31 * result + (Location != null ? Location.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "RegisteredExtApp{" +
                   "mId='" + EndpointId + '\'' +
                   ", mType='" + Type + '\'' +
                   ", mAgency='" + Agency + '\'' +
                   ", mName='" + Name + '\'' +
                   ", mKeepAliveWait='" + KeepAliveWait + '\'' +
                   ", mKeepAliveTimeout='" + KeepAliveTimeout + '\'' +
                   ", mControls='" + Controls + '\'' +
                   ", mAllowedCapabilities='" + AllowedCapabilities + '\'' +
                   ", mApiVersion='" + ApiVersion + '\'' +
                   ", mOptions=" + Options +
                   ", mLocation=" + Location +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RegisteredExtApp;
        }
    }

    /// <summary>
    /// Reports that an endpoint declined an incident net invitation, with an optional Reason; all
    /// three strings take part in equality and hashing.
    /// </summary>
    [XmlRoot]
    public class RejectInvitation : IMessage, Marshall.IEpswMarshallable
    {
        /// <returns> The Id of the endpoint that is rejecting the incident net invitation. </returns>
        public string EndpointId { get; set; }

        /// <returns> The Id of the incident net that the member rejection applies. </returns>
        public string IncidentNetId { get; set; }

        /// <returns> Reject reason.
        /// Text message sent to the event initiator and to all members of the event that the member has been invited to join. This text message is ignored and not sent to the EPSW if an Id identifying the endpoint that is rejecting the invitation is not included in the request. </returns>
        public string Reason { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is RejectInvitation that)) return false;
            return string.Equals(EndpointId, that.EndpointId) && string.Equals(IncidentNetId, that.IncidentNetId) &&
                   string.Equals(Reason, that.Reason);
        }

        public override int GetHashCode()
        {
            var result = EndpointId != null ? EndpointId.GetHashCode() : 0;
            result = 31 * result + (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (Reason != null ? Reason.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "RejectInvitation{" +
                   "endpointId='" + EndpointId + '\'' +
                   ", incidentNetId='" + IncidentNetId + '\'' +
                   ", reason='" + Reason + '\'' +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RejectInvitation;
        }
    }

    /// <summary>
    /// Endpoint data sent as a removal message. Equality and hashing build on the Endpoint base
    /// class instead of repeating its fields.
    /// </summary>
    public class RemoveEndpoint : Endpoint, IMessage
    {
        public override int GetHashCode()
        {
            // Adding the hash of the MessageType value lets the same endpoint data hash
            // differently depending on which Endpoint-derived message carries it, as long as those
            // enum values differ.
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override bool Equals(object o)
        {
            // The base comparison runs first. The type test then rejects an object of another type
            // that carries identical data, though a subclass of RemoveEndpoint still passes it.
            if (!base.Equals(o)) return false;
            return o is RemoveEndpoint;
        }

        public override string ToString()
        {
            return "RemoveEndpoint{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RemoveEndpoint;
        }
    }

    /// <summary>
    /// Plain data class, not an IMessage. RemoveIncidentNetMember and RemoveMember inherit its
    /// three properties and its equality, and each adds its own MessageType.
    /// </summary>
    public class RemoveIncidentMember
    {
        public string Reason { get; set; }
        public string IncidentNetId { get; set; }
        public string EndpointId { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is RemoveIncidentMember that)) return false;
            return string.Equals(Reason, that.Reason) && string.Equals(IncidentNetId, that.IncidentNetId) &&
                   string.Equals(EndpointId, that.EndpointId);
        }

        public override int GetHashCode()
        {
            // With Reason, IncidentNetId and EndpointId hashing to 1, 2 and 3, the result is
            // (1*31+2)*31+3 = 1026.
            var result = Reason != null ? Reason.GetHashCode() : 0;
            result = 31 * result + (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (EndpointId != null ? EndpointId.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "RemoveIncidentMember{" +
                   "mReason='" + Reason + '\'' +
                   ", mIncidentNetId='" + IncidentNetId + '\'' +
                   ", mEndpointId='" + EndpointId + '\'' +
                   '}';
        }
    }

    /// <summary>
    /// Incident data sent as a removal message. It follows the RemoveEndpoint pattern: the message
    /// type is added to the base hash, and equality also requires the argument to be a
    /// RemoveIncidentNet.
    /// </summary>
    public class RemoveIncidentNet : Incident, IMessage
    {
public override int GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (!base.Equals(o)) return false;
            return o is RemoveIncidentNet;
        }

        public override string ToString()
        {
            return "RemoveIncidentNet{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RemoveIncidentNet;
        }

    }

    /// <summary>
    /// Names a conduit by Name within an incident net; both strings decide equality and the hash.
    /// </summary>
    public class RemoveIncidentNetConduit : IMessage
    {
                public string IncidentNetId { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return "RemoveIncidentNetConduit{" +
                   "mIncidentNetId='" + IncidentNetId + '\'' +
                   ", mName='" + Name + '\'' +
                   '}';
        }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is RemoveIncidentNetConduit that)) return false;
            return string.Equals(IncidentNetId, that.IncidentNetId) && string.Equals(Name, that.Name);
        }

        public override int GetHashCode()
        {
            var result = IncidentNetId != null ? IncidentNetId.GetHashCode() : 0;
            result = 31 * result + (Name != null ? Name.GetHashCode() : 0);
            return result;
        }

        public MessageType getMessageType()
        {
            return MessageType.RemoveIncidentNetConduit;
        }

    }

    public class RemoveIncidentNetMember : RemoveIncidentMember, IMessage
    {
        public override bool Equals(object o)
        {
            if (this == o) return true;
            // The as-cast returns null for a plain RemoveIncidentMember or a RemoveMember, so
            // those are unequal to this object even with identical data.
            var that = o as RemoveIncidentNetMember;

            if (that == null) return false;

            if (!base.Equals(that))
            {
                return false;
            }

            return string.Equals(Reason, that.Reason);
        }

        public override int GetHashCode()
        {
            var result = base.GetHashCode();
            result = 31 * result + (Reason != null ? Reason.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "RemoveIncidentNetMember{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RemoveIncidentNetMember;
        }
    }

    [XmlRoot]
    public class RemoveMember : RemoveIncidentMember, IMessage, Marshall.IEpswMarshallable
    {
        public override bool Equals(object o)
        {
            if (this == o) return true;
            // Same structure as RemoveIncidentNetMember: only another RemoveMember can be equal,
            // and the inherited comparison then checks the three fields.
            var that = o as RemoveMember;
            if (that == null) return false;

            if (!base.Equals(o))
                return false;

            return string.Equals(Reason, that.Reason);
        }

        public override int GetHashCode()
        {
            var result = base.GetHashCode();
            result = 31 * result + (Reason != null ? Reason.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "RemoveMember{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RemoveMember;
        }
    }

    /// <summary>
    /// Endpoint data sent as a report message; equality and hashing follow the same pattern as
    /// RemoveEndpoint.
    /// </summary>
    public class ReportEndpoint : Endpoint, IMessage
    {
        public override int GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (!base.Equals(o)) return false;
            return o is ReportEndpoint;
        }

        public override string ToString()
        {
            return "ReportEndpoint{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.ReportEndpoint;
        }

    }

    public class RequestExternalChannelSelection : IMessage
    {
        public string IncidentNetId { get; set; }
        public string EndpointId { get; set; }
        public List<ChannelSelection> Channels { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is RequestExternalChannelSelection that)) return false;
            if (IncidentNetId != null ? IncidentNetId != that.IncidentNetId : that.IncidentNetId != null) return false;
            if (EndpointId != null ? EndpointId != that.EndpointId : that.EndpointId != null) return false;
            // Channel lists are compared element by element, in order, using each element's
            // Equals, so the same channels in a different order are unequal. A null list equals
            // only another null list, and an empty list only another empty list.
            if (Channels != null)
            {
                if (that.Channels == null) return false;
                return Channels.SequenceEqual(that.Channels);
            }

            return that.Channels == null;
        }

        public override int GetHashCode()
        {
            var result = IncidentNetId?.GetHashCode() ?? 0;
            result = 31 * result + (EndpointId?.GetHashCode() ?? 0);
            // Each element is folded in list order, with null elements counting as 0, which
            // matches the order-sensitive comparison in Equals. A null list and an empty list both
            // leave the result unchanged.
            if (Channels != null)
                foreach (var c in Channels)
                    result = 31 * result + (c?.GetHashCode() ?? 0);
            return result;
        }

        public override string ToString()
        {
            // When Channels is null, sChannels stays null, and concatenation renders it as
            // nothing, giving "channels=}". Two channels render as "A, B", because the separator
            // is added only before the second and later items; a null element appears as an empty
            // entry.
            string sChannels = null;
            if (Channels != null)
            {
                var sb = new StringBuilder();
                foreach (var c in Channels)
                {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append(c?.ToString() ?? string.Empty);
                }

                sChannels = sb.ToString();
            }

            return "RequestExternalChannelSelection{" +
                   "incidentNetId='" + IncidentNetId + '\'' +
                   ", endpointId='" + EndpointId + '\'' +
                   ", channels=" + sChannels +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.RequestExternalChannelSelection;
        }
    }

    /// <summary>
    /// A generic reply made of a Status and a Text, which are compared and hashed in that order.
    /// </summary>
    public class Response : IMessage
    {
        public string Status { get; set; }
        public string Text { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            var that = o as Response;
            if (that == null) return false;

            if (!string.Equals(Status, that.Status))
                return false;

            return string.Equals(Text, that.Text);
        }

        public override int GetHashCode()
        {
            var result = Status != null ? Status.GetHashCode() : 0;
            result = 31 * result + (Text != null ? Text.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "Response{" +
                   "Status='" + Status + '\'' +
                   ", Text='" + Text + '\'' +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.Response;
        }

    }

    [XmlRoot]
    public class SelectExternalChannel : IMessage, Marshall.IEpswMarshallable
    {
        public string IncidentNetId { get; set; }

        public string Channel { get; set; }

        public string EndpointId { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is SelectExternalChannel that)) return false;
            return string.Equals(IncidentNetId, that.IncidentNetId) && string.Equals(Channel, that.Channel) &&
                   string.Equals(EndpointId, that.EndpointId);
        }

        public override int GetHashCode()
        {
            var result = IncidentNetId != null ? IncidentNetId.GetHashCode() : 0;
            result = 31 * result + (Channel != null ? Channel.GetHashCode() : 0);
            result = 31 * result + (EndpointId != null ? EndpointId.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "SelectExternalChannel{" +
                   "incidentNetId='" + IncidentNetId + '\'' +
                   ", channel='" + Channel + '\'' +
                   ", endpointId='" + EndpointId + '\'' +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.SelectExternalChannel;
        }
    }

    /// <summary>
    /// The XML root is named SendDTMFDigits, spelled differently from the class, so the wire name
    /// comes from the attribute and not from the class name.
    /// </summary>
    [XmlRoot("SendDTMFDigits")]
    public class SendDtmfDigits : IMessage, Marshall.IEpswMarshallable
    {
        public string IncidentNetId { get; set; }
        public string EndpointId { get; set; }
        public string ToneSequence { get; set; }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is SendDtmfDigits that)) return false;
            // The string == operator compares values and accepts null, so this works like the
            // string.Equals calls used in the other classes.
            return IncidentNetId == that.IncidentNetId && EndpointId == that.EndpointId &&
                   ToneSequence == that.ToneSequence;
        }

        public override int GetHashCode()
        {
            var result = IncidentNetId != null ? IncidentNetId.GetHashCode() : 0;
            result = 31 * result + (EndpointId != null ? EndpointId.GetHashCode() : 0);
            result = 31 * result + (ToneSequence != null ? ToneSequence.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "SendDtmfDigits{" +
                   "IncidentNetId='" + IncidentNetId + '\'' +
                   ", EndpointId='" + EndpointId + '\'' +
                   ", ToneSequence='" + ToneSequence + '\'' +
                   '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.SendDTMFDigits;
        }
    }

    /// <summary>
    /// Endpoint data sent as an update message; equality and hashing follow the same pattern as
    /// RemoveEndpoint.
    /// </summary>
    public class UpdateEndpoint : Endpoint, IMessage
    {
public override int GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (!base.Equals(o)) return false;
            return o is UpdateEndpoint;
        }

        public override string ToString()
        {
            return "UpdateEndpoint{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.UpdateEndpoint;
        }

    }

    public class UpdateIncidentNetConduit : IMessage
    {
        /// <returns> User-unique identifier of the incidentNet that needs to be updated. </returns>
        public string IncidentNetId { get; set; }

        /// <returns> User-unique identifier of the user that needs to be added to the media collaboration session. </returns>
        public string EndpointId { get; set; }

        /// <returns> The conduit flag to modify. </returns>
        public string Conduit { get; set; }

        /// <returns> Whether or not to enable media downlink from the media collaboration session the user has added. </returns>
        public bool? RxEnabled { get; set; }

        /// <returns> Semi-persistent property used to store auxiliary member state. </returns>
        public string FlowState { get; set; }

        /// <returns> Semi-persistent property used to store auxiliary member state. </returns>
        public string Name { get; set; }

        /// <returns> Semi-persistent property used to store auxiliary member state. </returns>
        public string Flow { get; set; }

        /// <returns> Semi-persistent property used to store auxiliary member information. </returns>
        public string Type { get; set; }

        /// <summary>
        /// Leaves every property null, for callers that set the properties directly.
        /// </summary>
        public UpdateIncidentNetConduit()
        {
        }

        /// <summary>
        /// Fills the properties from a database row by column name, visiting each column once, in
        /// order. NULL values are skipped, so the matching property keeps its default of null, and
        /// unmatched column names are ignored. Names match case-sensitively and exactly as written,
        /// including the mixed-case endpointId.
        /// </summary>
        public UpdateIncidentNetConduit(Dao.IDatabaseReader row)
        {
            for (var i = 0; i < row.FieldCount; i++)
            {
                if (row.IsDBNull(i)) continue;

                switch (row.GetName(i))
                {
                    case "incident_net_id":
                        IncidentNetId = row.GetString(i);
                        break;
                    case "endpointId":
                        EndpointId = row.GetString(i);
                        break;
                    case "conduit":
                        Conduit = row.GetString(i);
                        break;
                    case "rx_enabled":
                        // rx_enabled is the only column read as a boolean; every other matched
                        // column is read with GetString.
                        RxEnabled = row.GetBoolean(i);
                        break;
                    case "flow_state":
                        FlowState = row.GetString(i);
                        break;
                    case "name":
                        Name = row.GetString(i);
                        break;
                    case "flow":
                        Flow = row.GetString(i);
                        break;
                    case "type":
                        Type = row.GetString(i);
                        break;
                }
            }
        }

        /// <summary>
        /// "yes" in any letter case short-circuits the || while b is still true, giving true.
        /// Otherwise bool.TryParse decides, so "False" gives false and "TRUE" gives true.
        /// Unparsable text, including null, gives false and never null. Returns this so calls can
        /// be chained.
        /// </summary>
        public UpdateIncidentNetConduit setRxEnable(string value)
        {
            var b = true;
            RxEnabled = "yes".Equals(value, System.StringComparison.OrdinalIgnoreCase) || bool.TryParse(value, out b) ? b : new bool?(false);
            return this;
        }

        public override string ToString()
        {
            return "UpdateIncidentNetConduit{" +
                   "mIncidentNetId='" + IncidentNetId + '\'' +
                   ", mEndpointId='" + EndpointId + '\'' +
                   ", mConduit='" + Conduit + '\'' +
                   ", mRxEnable='" + RxEnabled + '\'' +
                   ", mFlowState='" + FlowState + '\'' +
                   ", mName='" + Name + '\'' +
                   ", mFlow='" + Flow + '\'' +
                    ", mType='" + Type + '\'' +
                    '}';
        }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (!(o is UpdateIncidentNetConduit that)) return false;

            if (IncidentNetId != null ? !IncidentNetId.Equals(that.IncidentNetId) : that.IncidentNetId != null)
                return false;
            if (EndpointId != null ? !EndpointId.Equals(that.EndpointId) : that.EndpointId != null) return false;
            if (Conduit != null ? !Conduit.Equals(that.Conduit) : that.Conduit != null) return false;
            // Nullable equality compares the values, so true matches only true; a null on one side
            // and a value on the other fails.
            if (RxEnabled != null ? !RxEnabled.Equals(that.RxEnabled) : that.RxEnabled != null) return false;
            if (FlowState != null ? !FlowState.Equals(that.FlowState) : that.FlowState != null) return false;
            if (Name != null ? !Name.Equals(that.Name) : that.Name != null) return false;
            if (Flow != null ? !Flow.Equals(that.Flow) : that.Flow != null) return false;
            return Type != null ? Type.Equals(that.Type) : that.Type == null;
        }

        public override int GetHashCode()
        {
            var result = IncidentNetId != null ? IncidentNetId.GetHashCode() : 0;
            result = 31 * result + (EndpointId != null ? EndpointId.GetHashCode() : 0);
            result = 31 * result + (Conduit != null ? Conduit.GetHashCode() : 0);
            // Nullable GetHashCode gives 0 for null, and bool hashes false to 0 and true to 1, so
            // null and false contribute the same value here.
            result = 31 * result + RxEnabled.GetHashCode();
            result = 31 * result + (FlowState != null ? FlowState.GetHashCode() : 0);
            result = 31 * result + (Name != null ? Name.GetHashCode() : 0);
            result = 31 * result + (Flow != null ? Flow.GetHashCode() : 0);
            result = 31 * result + (Type != null ? Type.GetHashCode() : 0);
            return result;
        }

        public MessageType getMessageType()
        {
            return MessageType.UpdateIncidentNetConduit;
        }
    }

    /// <summary>
    /// Incident member data sent as an update message; the message type is added to the base hash.
    /// </summary>
    public class UpdateIncidentNetMember : IncidentMember, IMessage
    {
        public override int GetHashCode()
        {
            return base.GetHashCode() + getMessageType().GetHashCode();
        }

        public override bool Equals(object o)
        {
            // The type test runs first, so any other type returns false before the IncidentMember
            // comparison is reached.
            return o is UpdateIncidentNetMember && base.Equals(o);
        }

        public override string ToString()
        {
            return "UpdateIncidentNetMember{" + base.ToString() + '}';
        }

        public MessageType getMessageType()
        {
            return MessageType.UpdateIncidentNetMember;
        }
    }

    /// <summary>
    /// A message meant for display to a user. Equality covers all six properties, including
    /// KeepOnTop.
    /// </summary>
    public class UserMessage : IMessage
    {
        public string RequestId { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ButtonLabel { get; set; }
        public bool KeepOnTop { get; set; }

        /// <summary>
        /// Only text that bool.TryParse accepts as true, such as "true" or "TRUE", turns KeepOnTop
        /// on. "yes", "1", null or any unparsable text leave it false, because a failed TryParse
        /// sets b to false.
        /// </summary>
        public void setKeepOnTop(string value)
        {
            var b = false;
            bool.TryParse(value, out b);
            KeepOnTop = b;
        }

        public override string ToString()
        {
            return "UserMessage{" +
                   "RequestId='" + RequestId + '\'' +
                   ", Type='" + Type + '\'' +
                   ", Title='" + Title + '\'' +
                   ", Text='" + Text + '\'' +
                   ", ButtonLabel='" + ButtonLabel + '\'' +
                   ", KeepOnTop='" + KeepOnTop + '\'' +
                   '}';
        }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            var that = o as UserMessage;
            if (that == null) return false;

            if (RequestId != that.RequestId)
                return false;
            if (Type != that.Type)
                return false;
            if (Title != that.Title)
                return false;
            if (Text != that.Text)
                return false;
            if (ButtonLabel != that.ButtonLabel)
                return false;
            return KeepOnTop == that.KeepOnTop;
        }

        public override int GetHashCode()
        {
            int result = RequestId != null ? RequestId.GetHashCode() : 0;
            result = 31 * result + (Type != null ? Type.GetHashCode() : 0);
            result = 31 * result + (Title != null ? Title.GetHashCode() : 0);
            result = 31 * result + (Text != null ? Text.GetHashCode() : 0);
            result = 31 * result + (ButtonLabel != null ? ButtonLabel.GetHashCode() : 0);
            // KeepOnTop adds 1 for true and 0 for false before the result is returned.
            result = 31 * result + KeepOnTop.GetHashCode();
            return result;
        }

        public MessageType getMessageType()
        {
            return MessageType.UserMessage;
        }
    }
}
