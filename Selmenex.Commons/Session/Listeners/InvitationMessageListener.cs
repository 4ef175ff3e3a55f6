/*
 * Handles InviteMember messages by resolving the incident and the inviting endpoint from the
 * database and then deciding how to answer. Managed talkgroups are accepted automatically. Ad hoc
 * talkgroups created by this session's own endpoint are accepted and announced with a
 * TalkgroupOnline broadcast. Every other known incident is broadcast as an Invitation for the
 * application to handle, and an unknown incident produces nothing.
 */
using System;
using Selmenex.Commons.Data;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Session.Listeners
{
    public class InvitationMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;

        public InvitationMessageListener(IEPSession session)
        {
            mSession = (IInternalSession)session;
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter()
                .addMessageType(MessageType.InviteMember);
        }

        public void OnMessage(XmlEventMessage message)
        {
            try
            {
                if ((message != null) && (message.Message != null) && (mSession != null))
                {
                    // The unchecked cast relies on Filter, which admits only InviteMember
                    // messages.
                    InviteMember inviteMsg = (InviteMember)message.Message;
                    bool sendInvite = true;

                    Incident incident = mSession.Database.getIncidentDatabaseWorker().findIncident(inviteMsg.IncidentNetId);
                    Endpoint invitingEndpoint = mSession.Database.getEndpointDatabaseWorker().findEndpoint(inviteMsg.InvitingEndpointId);
                    // When the incident is not in the local database the invite is dropped without
                    // any report.
                    if (incident != null)
                    {
                        Invitation invite = new Invitation();
                        invite.Incident = incident;
                        invite.InvitingEndpoint = invitingEndpoint;

                        if (incident.isTalkgroup())
                        {
                            if (incident.Type == Incident.EType.TALKGROUP_MANAGED)
                            {
                                // Managed talkgroups are joined without asking, so no Invitation
                                // is broadcast for them.
                                mSession.IncidentManager.acceptInvite(invite);
                                sendInvite = false;
                            }
                            // An ad hoc talkgroup is auto-accepted only when this session's
                            // endpoint created it; ad hoc talkgroups from others fall through to
                            // the broadcast.
                            if (incident.Type == Incident.EType.TALKGROUP_ADHOC && mSession.SessionData.EndpointId == incident.Creator)
                            {
                                mSession.IncidentManager.acceptInvite(invite);
                                mSession.broadcastMessage(new TalkgroupOnline { Name = incident.IncidentNetName });
                                sendInvite = false;
                            }
                        }

                        if (sendInvite) mSession.broadcastMessage(invite);
                    }
                }
            }
            catch (Selmenex.Commons.Dao.DaoException err)
            {
                mSession.ErrorController.OnError(6,
                    "Database problem in Invitation listener!", err);
            }
            catch (ServiceException err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNRECOVERABLE,
                    "Service exception in Invitation listener!", err);
            }
        }

        public void Shutdown(string reason)
        {
        }
    }
}
