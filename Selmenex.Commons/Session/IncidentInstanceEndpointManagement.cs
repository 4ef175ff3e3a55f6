/*
 * Wraps one incident, identified by its net id, for membership work through a session. Read calls
 * for members and conduits go to the session database's incident worker. Change calls build a
 * membership or control message and hand it to the session's sendMessage, so their effect follows
 * later rather than as a return value. Both fields are set once in the constructor and read by
 * every method. A ServiceException from the database or the send is rethrown as an
 * IncidentException whose EType is NO_CONNECTION for reads and INVALID_ENDPOINT for sends.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session
{
    public class IncidentInstanceEndpointManagement
    {
        /// <summary>
        /// Holds the constructor's session after the cast; every read and send goes through it.
        /// </summary>
        private IInternalSession mSession;
        private string mIncidentNetId;

        /// <summary>
        /// The session must also implement IInternalSession, otherwise the cast throws
        /// InvalidCastException here rather than at first use.
        /// </summary>
        public IncidentInstanceEndpointManagement(IEPSession session, string incidentNetId)
        {
            mSession = (IInternalSession) session;
            mIncidentNetId = incidentNetId;
        }
        /// <summary>
        /// filter and orderBy are passed straight to the incident worker; IncidentInstanceImpl
        /// supplies null for either when its caller leaves them out.
        /// </summary>
        public List<IncidentMember> getMembers(EndpointFilter filter, EndpointOrderBy orderBy) {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentMembers(mIncidentNetId, filter, orderBy);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to get Incident Members for incident: " + mIncidentNetId, e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Sends a RemoveMember for any endpoint id without checking membership or incident type;
        /// IncidentInstanceImpl checks an Endpoint object before calling this.
        /// </summary>
        public void removeEndpointFromIncident(string endpointId) {
            try {
                RemoveMember removeMember = new RemoveMember();
                removeMember.EndpointId = endpointId;
                removeMember.IncidentNetId = mIncidentNetId;
                mSession.sendMessage(removeMember);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send RemoveMember: " + endpointId + " " +
                        mIncidentNetId + "to epsw.", e, IncidentException.EType.INVALID_ENDPOINT);
            }

        }

        /// <summary>
        /// Removes the session's own endpoint by sending a RemoveMember for it, but only after
        /// three checks on the stored incident, each of which throws before anything is sent: the
        /// incident must still be in the database, must not be TALKGROUP_MANAGED, and must not have
        /// been created by this endpoint.
        /// </summary>
        public void leaveIncident() {
            try {
                Incident incident = mSession.Database.getIncidentDatabaseWorker().findIncident(mIncidentNetId);
                if (incident != null) {
                    if (incident.Type == Incident.EType.TALKGROUP_MANAGED) {
                        throw new IncidentException("Invalid incident type to leave: TALKGROUP_MANAGED",
                                IncidentException.EType.INVALID_INCIDENT);
                    }
                    // Compares the incident's creator with our own endpoint id, so leaveIncident
                    // never sends a RemoveMember for the creator.
                    if (mSession.SessionData.EndpointId == incident.Creator) {
                        throw new IncidentException("Can't leave an incident we created",
                                IncidentException.EType.INVALID_INCIDENT);
                    }
                    RemoveMember removeMember = new RemoveMember();
                    removeMember.EndpointId = mSession.SessionData.EndpointId;
                    removeMember.IncidentNetId = mIncidentNetId;
                    mSession.sendMessage(removeMember);
                } else {
                    throw new IncidentException("Incident is no longer in database - invalid incident",
                            IncidentException.EType.INVALID_INCIDENT);
                }

            } catch (ServiceException e) {
                throw new IncidentException("Unable to leave incident: " + mIncidentNetId, e, 
                        IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// The move names source (this incident), destination and endpoint; IncidentInstanceImpl
        /// first checks that the endpoint is a controllable CHAN resource.
        /// </summary>
        public void moveMember(string endpointId, string destinationIncidentId) {
            try {
                MoveMember moveMember = new MoveMember {
                    DestinationIncident = destinationIncidentId,
                    EndpointId = endpointId,
                    SourceIncident = mIncidentNetId
                };
                mSession.sendMessage(moveMember);
            } catch (ServiceException e) {
                throw new IncidentException(string.Format("Unable to send move endpoint: {0} to {1}",
                        endpointId, destinationIncidentId), e, IncidentException.EType.INVALID_ENDPOINT);
            }
        }
        public void inviteEndpointToIncident(string endpointId) {
            try {
                InviteMember inviteMember = new InviteMember();
                inviteMember.EndpointId = endpointId;
                inviteMember.IncidentNetId = mIncidentNetId;
                mSession.sendMessage(inviteMember);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send invite endpoint: " + endpointId + " to epsw.", e,
                        IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// Unlike inviteEndpointToIncident, the message also carries our own endpoint id as
        /// InvitingEndpointId and telno as Destination. The message is built outside the try, so
        /// only the send is wrapped.
        /// </summary>
        public void inviteTnicToIncident(string endpointId, string telno) {
            InviteMember inviteMember = new InviteMember();
            inviteMember.EndpointId = endpointId;
            inviteMember.IncidentNetId = mIncidentNetId;
            inviteMember.InvitingEndpointId = mSession.SessionData.EndpointId;
            inviteMember.Destination = telno;
            try {
                mSession.sendMessage(inviteMember);
            } catch (ServiceException e) {
                throw new IncidentException(
                        string.Format("Unable to send invite tnic: {0} to epsw with number: {1}.",
                        endpointId, telno), e, IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// digit is sent unchanged as ToneSequence, so a string such as "12#" goes out as one
        /// sequence; nothing here checks its characters.
        /// </summary>
        public void sendDtmfDigit(string endpointId, string digit) {
            SendDtmfDigits sendDtmfDigits = new SendDtmfDigits();
            sendDtmfDigits.EndpointId = endpointId;
            sendDtmfDigits.IncidentNetId = mIncidentNetId;
            sendDtmfDigits.ToneSequence = digit;
            try {
                mSession.sendMessage(sendDtmfDigits);
            } catch (ServiceException e) {
                throw new IncidentException(string.Format("Unable to send dtmf digits: {0} to {1}.", digit, mIncidentNetId), 
                        e, IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// Switches the RadioMonitor binary control on or off for one endpoint in this incident.
        /// </summary>
        public void sendRadioMonitorRequest(string endpointId, bool enabled) {
            BinaryControl binaryControl = new BinaryControl {
                Name = "RadioMonitor",
                Val = enabled.ToString().ToLowerInvariant()
            };
            DeviceControlRequest deviceControlRequest = new DeviceControlRequest {
                EndpointId = endpointId,
                IncidentNetId = mIncidentNetId,
                DevCntrl = binaryControl
            };
            try {
                mSession.sendMessage(deviceControlRequest);
            } catch (ServiceException e) {
                throw new IncidentException(string.Format("Unable to send radio request: {0} to {1}.", enabled, endpointId), 
                        e, IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// Uses the incidentId argument rather than this instance's id, and only the Channel
        /// property of channelSelection; IncidentInstanceImpl passes its own id.
        /// </summary>
        public void selectExternalChannel(string endpointId, string incidentId, ChannelSelection channelSelection) {
            SelectExternalChannel selectExternalChannel = new SelectExternalChannel {
                Channel = channelSelection.Channel,
                EndpointId = endpointId,
                IncidentNetId = incidentId
            };

            try {
                mSession.sendMessage(selectExternalChannel);
            } catch (ServiceException e) {
                throw new IncidentException(string.Format("Unable to send selectExternalChannel: {0} for {1} in {2}.",
                        channelSelection.Channel, endpointId, incidentId), 
                        e, IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// IncidentConduitType.ALL is passed as the type, in contrast to getConduitsWithType.
        /// </summary>
        public List<UpdateIncidentNetConduit> getConduits() {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentNetConduits(mIncidentNetId, 
                        IncidentConduitType.ALL);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to get conduits for incident: " + mIncidentNetId, e, 
                        IncidentException.EType.NO_CONNECTION);
            }

        }

        /// <summary>
        /// The conduit is looked up by this incident and the member's endpoint id, so a member's
        /// conduit is found by endpoint id rather than by conduit name.
        /// </summary>
        public UpdateIncidentNetConduit getConduit(IncidentMember member) {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentNetConduit(mIncidentNetId, 
                        member.EndpointId);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to find conduit for " + member.EndpointId , e, 
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Same lookup as getConduits but with a caller-chosen conduit type, which also appears in
        /// the failure message.
        /// </summary>
        public List<UpdateIncidentNetConduit> getConduitsWithType(IncidentConduitType type) {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentNetConduits(mIncidentNetId, type);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to get conduits for incident: "
                     + mIncidentNetId + " with type: " + type, e, 
                        IncidentException.EType.NO_CONNECTION);
            }
        }
    }
}
