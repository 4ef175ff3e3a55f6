/*
 * Routes session-level XML messages to one session listener callback and hands FTP conduit flows
 * to an FTP client. Filter names the eight message types this listener accepts, and OnMessage
 * switches on the payload's type to pick a handler or to call the callback directly. Exceptions
 * thrown inside the handlers and callbacks are caught and reported through the session's
 * ErrorController, so they do not reach the dispatcher. A Disconnect message shuts the session
 * down instead of calling the callback.
 */
using Selmenex.Commons.Http.Message;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using System;
using System.Net;

namespace Selmenex.Commons.Session.Listeners {
    /**
     * Session Callback Listener:
     *
     * Listens for xml messages that would traditionally be associated
     * with SessionCallback.  
     */
    public class SessionMessageListener : IXmlMessageEventListener {
        /// <summary>
        /// The callback object's string form is appended to this prefix in every error report, and
        /// some reports add a suffix naming the callback method.
        /// </summary>
        private static readonly string ERROR_MSG = "Critical error in Session callback: ";

        private IInternalSession mSession;
        private Selmenex.Commons.Listeners.ISessionListener mCallback;
        private Selmenex.Commons.Ftp.IFtpClient mFtpClient;

        /// <summary>
        /// The session must implement IInternalSession, because this cast throws
        /// InvalidCastException otherwise.
        /// </summary>
        public SessionMessageListener(IEPSession session, ISessionListener callback, Selmenex.Commons.Ftp.IFtpClient ftpClient) {
            mSession = (IInternalSession)session;
            mCallback = callback;
            mFtpClient = ftpClient;
        }

        /// <summary>
        /// OnMessage handles these eight types, and its default branch ignores any other type.
        /// </summary>
        public IMessageFilter Filter() {
            return new BasicMessageFilter()
                .addMessageType(MessageType.CreateGlobalConduit)
                .addMessageType(MessageType.InviteMember)
                .addMessageType(MessageType.UserMessage)
                .addMessageType(MessageType.Disconnect)
                .addMessageType(MessageType.ConduitControlAssociationStatus)
                .addMessageType(MessageType.RemoveIncidentNetMember)
                .addMessageType(MessageType.PRODUCED_ClientReconnecting)
                .addMessageType(MessageType.PRODUCED_ClientReconnected);
        }

        public void OnMessage(XmlEventMessage message) {
            // A missing message, a missing payload or a null session drops the message without a
            // report.
            if (message != null && message.Message != null && mSession != null) {
                switch (message.Message.getMessageType()) {
                    case MessageType.CreateGlobalConduit:
                        handleCreateGlobalConduit((CreateGlobalConduit)message.Message);
                        break;
                    case MessageType.InviteMember:
                        handleInviteMember((InviteMember)message.Message);
                        break;
                    case MessageType.ConduitControlAssociationStatus:
                        handleConduitControlAssociationStatus((ConduitControlAssociationStatus)message.Message);
                        break;
                    case MessageType.RemoveIncidentNetMember:
                        handleRemoveIncidentNetMember((RemoveIncidentNetMember)message.Message);
                        break;
                    case MessageType.UserMessage:
                        try {
                            mCallback.OnUserMessage((UserMessage)message.Message);
                        } catch (Exception e) {
                            mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback, new ServiceException(e));
                        }
                        break;
                    case MessageType.Disconnect:
                        // This case has no try block, so any exception from internalShutdown
                        // propagates to the caller. The message's Cause is forwarded together with
                        // the EPSW_MESSAGE reason.
                        mSession.internalShutdown(DisconnectReason.EPSW_MESSAGE, ((Disconnect)message.Message).Cause);
                        break;
                    case MessageType.PRODUCED_ClientReconnecting:
                        try {
                            mCallback.OnReconnecting();
                        } catch (Exception e) {
                            // The suffix names the callback method that failed, because both
                            // reconnect cases share the same prefix.
                            mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback + " : onReconnecting", new ServiceException(e));
                        }
                        break;
                    case MessageType.PRODUCED_ClientReconnected:
                        try {
                            mCallback.OnReconnected();
                        } catch (Exception e) {
                            mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback + " : onReconnected", new ServiceException(e));
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        
        /// <summary>
        /// Does nothing, because this listener holds nothing it needs to release.
        /// </summary>
        public void Shutdown(string reason) {}

        /// <summary>
        /// Raises OnInvite only for incidents found in the local database, and invites for unknown
        /// incidents are dropped silently. Talkgroup invites are rejected when the talkgroup's
        /// metadata marks it as managed, or when it is ad hoc and this endpoint created it.
        /// </summary>
        private void handleInviteMember(InviteMember invite) {
            try {
                Boolean isValidInvite = true;
                Commons.Data.Incident incident = mSession.Database.getIncidentDatabaseWorker().findIncident(invite.IncidentNetId);
                if (incident != null) {
                    TalkgroupMetadata metadata = null;
                    if (incident.isTalkgroup()) {
                        // Talkgroup metadata is looked up by the incident's name, not its id, over
                        // the TIM connection.
                        metadata = mSession.ApiConnection.getTimConnection().getMetadataForTalkgroup(incident.IncidentNetName);
                        if (metadata != null && metadata.Type == Selmenex.Commons.Data.Incident.EType.TALKGROUP_MANAGED) {
                            isValidInvite = false;
                        }
                        if (metadata != null && metadata.Type == Selmenex.Commons.Data.Incident.EType.TALKGROUP_ADHOC && mSession.SessionData.EndpointId == metadata.Creator) {
                            // dont accept invites for incidents you created
                            isValidInvite = false;
                        }
                    }
                    if (isValidInvite) {
                        Commons.Data.Endpoint invitingEndpoint = null;
                        // For a talkgroup with metadata, the inviter reported is the talkgroup's
                        // creator, not the InvitingEndpointId carried by the message.
                        if (incident.isTalkgroup() && metadata != null) {
                            invitingEndpoint = mSession.Database.getEndpointDatabaseWorker().findEndpoint(metadata.Creator);
                        } else {
                            invitingEndpoint = mSession.Database.getEndpointDatabaseWorker().findEndpoint(invite.InvitingEndpointId);
                        }

                        Invitation invitation = new Invitation();
                        invitation.Incident = incident;
                        invitation.InvitingEndpoint = invitingEndpoint;
                        mCallback.OnInvite(invitation);
                    }
                }
            } catch (Commons.Dao.DaoException e) {
                // Database and service exceptions are caught before the general case so that they
                // are reported with their own codes. The literal 6 has the same value as
                // CONNECTION_RESET_BY_PEER.
                mSession.ErrorController.OnError(6, "Database problem in SessionMessageListener handleInviteMember!", e);
            } catch (ServiceException e) {
                mSession.ErrorController.OnError(CApiErrorListener.RECEIVE_ERROR, "Service exception in SessionMessageListener handleInviteMember!", e);
            } catch (Exception e) {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback, new ServiceException(e));
            }
        }

        private void handleConduitControlAssociationStatus(ConduitControlAssociationStatus conduit) {
            try {
                // A status without an IncidentNetId is dropped and never reaches the callback.
                if (conduit.IncidentNetId != null) {
                    mCallback.OnConduitControlAssociation(conduit);
                }
            } catch (Exception e) {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback, new ServiceException(e));
            }
        }

        private void handleRemoveIncidentNetMember(RemoveIncidentMember member) {
            try {
                // Only removals of this session's own endpoint matter. The reason is matched
                // without regard to case: InvitationTimeout raises OnMissedInvite,
                // InvitationCancelled raises OnCanceledInvite, and any other or null reason raises
                // nothing.
                if (mSession.SessionData.EndpointId == member.EndpointId) {
                    if ("InvitationTimeout".Equals(member.Reason, StringComparison.OrdinalIgnoreCase) == true) {
                        mCallback.OnMissedInvite(member.IncidentNetId);
                    } else if ("InvitationCancelled".Equals(member.Reason, StringComparison.OrdinalIgnoreCase) == true) {
                        mCallback.OnCanceledInvite(member.IncidentNetId);
                    }
                }
            } catch (Exception e) {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback, new ServiceException(e));
            }
        }

        private void handleCreateGlobalConduit(CreateGlobalConduit conduit) {
            try {
                string flow = conduit.Flow;
                if (flow != null) {
                    // Contains is case-sensitive, and "sip" is tested first, so a flow that
                    // contains both "sip" and "ftp" is treated as SIP.
                    if (flow.Contains("sip")) {
                        // For example, "sip:x@host;udp" splits into "sip:x@host" as the SipUri and
                        // "udp" as the TransportType. A flow without a semicolon leaves
                        // TransportType unset, and text after a second semicolon is ignored.
                        string[] flowInfo = flow.Split(new char[] {';'});
                        SipAddrReceived addr = new SipAddrReceived {
                            SipUri = flowInfo[0],
                            LocalAddress = mSession.LocalAddress
                        };
                        if (flowInfo.Length > 1) {
                            addr.TransportType = flowInfo[1];
                        }
                        mCallback.OnSipAddrReceived(addr);
                    } else if (flow.Contains("ftp")) {
                        // The whole flow string becomes the FtpUri, and it goes with the
                        // connection's password to the FTP client rather than to the session
                        // callback.
                        FtpAddrReceived addr = new FtpAddrReceived {
                            FtpUri = flow,
                            Password = mSession.Connection.Password
                        };
                        mFtpClient.onRegister(addr);
                    }
                }

            } catch (Exception e) {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, ERROR_MSG + mCallback, new ServiceException(e));
            }
        }

    }
}
