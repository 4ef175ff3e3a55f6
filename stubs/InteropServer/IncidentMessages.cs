// Part of the interoperability server stand-in (see Program.cs): what the gateway does with the
// incident messages a signed-in client sends. It keeps incidents, members, invitations and
// conduits (files: FileMessages.cs) in the server's state, passes text messages on, and tells
// every signed-in session of each change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Selmenex.Stubs.InteropServer
{
    internal class IncidentMessages
    {
        private readonly Gateway mGateway;

        internal IncidentMessages(Gateway gateway)
        {
            mGateway = gateway;
        }

        private ServerData Data => mGateway.Server.Data;

        internal void Handle(GatewaySession from, XElement message)
        {
            EndpointData sender = Data.Endpoint(from.User.EndpointId);
            IncidentData incident = Data.Incident((string)message.Element("IncidentNetId") ?? (string)message.Element("SourceIncidentNetId"));
            switch (message.Name.LocalName)
            {
                case "CreateIncidentNet":
                    string name = WebUtility.UrlDecode((string)message.Element("IncidentNetName"));
                    if (Data.Incidents.Any(i => i.Name == name))
                    {
                        from.Send(new XElement("UserMessage", new XElement("Type", "Error"), new XElement("Title", "Create incident"),
                            new XElement("Text", "Incident name already in use: " + name)));
                        return;
                    }
                    var created = new IncidentData { Id = "in-" + Guid.NewGuid().ToString("N").Substring(0, 8), Name = name, Agency = sender.Agency, Creator = sender.Id,
                        Secure = (bool?)message.Element("Secured") ?? false };
                    created.Members.Add(sender.Id);
                    Data.Incidents.Add(created);
                    mGateway.Announce(created);
                    break;
                case "InviteMember" when incident != null:
                    string invitedId = (string)message.Element("EndpointId");
                    EndpointData invited = Data.Endpoint(invitedId);
                    if (invited == null || incident.Members.Contains(invitedId)) return;
                    if (!incident.Invited.Contains(invitedId)) incident.Invited.Add(invitedId);
                    Member(incident, invited, "INVITED");
                    mGateway.SessionOf(invitedId)?.Send(new XElement("InviteMember", new XElement("EndpointId", invitedId),
                        new XElement("IncidentNetId", incident.Id), new XElement("InvitingEndpointId", sender.Id)));
                    break;
                case "AcceptInvitation" when incident != null && incident.Invited.Remove(sender.Id):
                    incident.Members.Add(sender.Id);
                    Member(incident, sender, "ACCEPTED");
                    break;
                case "RejectInvitation" when incident != null && incident.Invited.Remove(sender.Id):
                    string reason = (string)message.Element("Reason") ?? "Rejected";
                    if (reason == "Blocked") Data.Blocks.Add(new BlockData { Blocker = sender.Id, Blocked = incident.Creator });
                    Removed(incident, sender.Id, reason);
                    break;
                case "RemoveMember" when incident != null:
                    string removed = (string)message.Element("EndpointId");
                    if (incident.Members.Remove(removed) | incident.Invited.Remove(removed)) Removed(incident, removed, "Removed");
                    break;
                case "MoveMember" when incident != null:
                    string moved = (string)message.Element("EndpointId");
                    IncidentData destination = Data.Incident((string)message.Element("DestinationIncident"));
                    if (destination == null || !incident.Members.Remove(moved)) return;
                    Removed(incident, moved, "Moved");
                    if (!destination.Members.Contains(moved)) destination.Members.Add(moved);
                    Member(destination, Data.Endpoint(moved), "ACCEPTED");
                    break;
                case "ConduitDatagram" when incident != null && (string)message.Element("Conduit") == "file":
                    mGateway.Files.Handle(from, incident, message);
                    break;
                case "ConduitDatagram" when incident != null:
                    mGateway.Broadcast(new XElement(message), from);
                    break;
                case "ConduitFlowStatus" when incident != null:
                    string conduit = (string)message.Element("Conduit");
                    var tx = (bool?)message.Element("TxEnable");
                    if (tx != null)
                    {
                        if (conduit == "radio") incident.Talker = tx == true ? sender.Id : (incident.Talker == sender.Id ? null : incident.Talker);
                        from.Send(Flow(incident, sender, conduit, new XElement("TxEnable", tx == true ? "true" : "false")));
                        mGateway.Broadcast(Flow(incident, sender, conduit, new XElement("RxActive", tx == true ? "true" : "false")), from);
                    }
                    var rx = (bool?)message.Element("RxEnable");
                    if (rx != null && incident.Conduits.ContainsKey(conduit))
                    {
                        // A video stream asked for or given up by a viewer.
                        if (rx == true) from.Send(Conduit(incident, conduit));
                        else from.Send(Flow(incident, sender, conduit, new XElement("flowState", "idle"), new XElement("RxEnable", "false")));
                    }
                    else if (rx != null) from.Send(Flow(incident, sender, conduit, new XElement("RxEnable", rx == true ? "true" : "false")));
                    break;
                case "ConduitAssociateControl" when incident != null:
                case "ConduitDisassociateControl" when incident != null:
                    from.Send(new XElement("ConduitControlAssociationStatus", new XElement("Conduit", (string)message.Element("Conduit")),
                        new XElement("IncidentNetId", incident.Id), new XElement("Control", (string)message.Element("Control"))));
                    break;
                case "CreateIncidentNetConduit" when incident != null:
                    string conduitName = (string)message.Element("Name") ?? sender.Name + " video";
                    incident.Conduits[conduitName] = sender.Id;
                    mGateway.Broadcast(Conduit(incident, conduitName), null);
                    break;
                case "DeleteIncidentNetConduit" when incident != null:
                    string deleted = (string)message.Element("Name");
                    if (deleted != null && incident.Conduits.Remove(deleted))
                    {
                        mGateway.Broadcast(new XElement("RemoveIncidentNetConduit", new XElement("IncidentNetId", incident.Id), new XElement("name", deleted)), null);
                    }
                    break;
            }
        }

        private static XElement Flow(IncidentData incident, EndpointData endpoint, string conduit, params XElement[] state)
        {
            return new XElement("ConduitFlowStatus", new XElement("incidentNetId", incident.Id), new XElement("endpointId", endpoint.Id),
                new XElement("conduit", conduit), state);
        }

        /// <summary>
        /// A video conduit and where its stream is served.
        /// </summary>
        private XElement Conduit(IncidentData incident, string name)
        {
            return new XElement("UpdateIncidentNetConduit", new XElement("name", name), new XElement("incidentNetId", incident.Id),
                new XElement("endpointId", incident.Conduits[name]), new XElement("type", "video"),
                new XElement("flow", "rtsp://" + mGateway.Server.Address + ":8554/" + Uri.EscapeDataString(name)));
        }

        /// <summary>
        /// Tells everyone an endpoint's membership status in an incident.
        /// </summary>
        private void Member(IncidentData incident, EndpointData endpoint, string status)
        {
            mGateway.Broadcast(MemberUpdate(incident, endpoint, status), null);
        }

        private static XElement MemberUpdate(IncidentData incident, EndpointData endpoint, string status)
        {
            return new XElement("UpdateIncidentNetMember", new XElement("IncidentNetId", incident.Id), new XElement("endpointId", endpoint.Id),
                new XElement("type", endpoint.Type), new XElement("agency", endpoint.Agency), new XElement("name", endpoint.Name),
                new XElement("Status", status));
        }

        /// <summary>
        /// An incident's members and invited endpoints, each with its status, as sent after its
        /// definition; one that the directory does not hold is left out.
        /// </summary>
        internal static IEnumerable<XElement> Members(IncidentData incident, ServerData data)
        {
            return incident.Members.Select(data.Endpoint).Where(e => e != null).Select(e => MemberUpdate(incident, e, "ACCEPTED"))
                .Concat(incident.Invited.Select(data.Endpoint).Where(e => e != null).Select(e => MemberUpdate(incident, e, "INVITED")));
        }

        private void Removed(IncidentData incident, string endpointId, string reason)
        {
            mGateway.Broadcast(new XElement("RemoveIncidentNetMember", new XElement("IncidentNetId", incident.Id), new XElement("EndpointId", endpointId),
                new XElement("Reason", reason)), null);
        }
    }
}
