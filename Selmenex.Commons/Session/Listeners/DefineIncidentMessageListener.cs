/*
 * Enriches each incoming incident-net definition, stores it and republishes it to the session. For
 * a talkgroup, Type and Creator are copied from the local talkgroup cache, or from the TIM
 * connection's metadata when the cache has no entry; any other definition is marked as an
 * INCIDENT. The message object is changed in place, stored through the incident database worker,
 * and then broadcast wrapped in a ProducedDefineIncident. A ServiceException along the way is
 * reported as a receive error, and the broadcast is skipped.
 */
using System;
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Commons.Service;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Http.Message;

namespace Selmenex.Commons.Session.Listeners
{
    public class DefineIncidentMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;

        public DefineIncidentMessageListener(IEPSession session)
        {
            // This cast requires the session to implement IInternalSession; any other IEPSession
            // makes the constructor throw InvalidCastException.
            mSession = (IInternalSession)session;
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter().addMessageType(MessageType.DefineIncidentNet);
        }

        public void OnMessage(XmlEventMessage message)
        {
            if(message != null && message.Message != null && mSession != null)
            {
                // The cast relies on Filter admitting only DefineIncidentNet messages.
                DefineIncidentNet defineIncidentNet = (DefineIncidentNet)message.Message;
                try
                {
                    string incidentNetName = defineIncidentNet.IncidentNetName;
                    if (defineIncidentNet.isTalkgroup())
                    {
                        // Update the type of talkgroup to work with the current database if it exists
                        Talkgroup talkgroup = mSession.Database.getTalkgroupDatabaseWorker().getTalkgroup(incidentNetName);

                        // We don't know about this talkgroup - so ask the TIM
                        if (talkgroup == null)
                        {
                            TalkgroupMetadata metadata = mSession.ApiConnection.getTimConnection().getMetadataForTalkgroup(incidentNetName);
                            // With no cached entry and no metadata, Type and Creator keep the
                            // values the message arrived with, and the definition is still stored
                            // and broadcast.
                            if (metadata != null)
                            {
                                defineIncidentNet.Type = metadata.Type;
                                defineIncidentNet.Creator = metadata.Creator;
                            }
                        }
                        else // We know about this talkgroup already
                        {
                            defineIncidentNet.Type = talkgroup.Type;
                            defineIncidentNet.Creator = talkgroup.Creator;
                        }
                        // Go ahead and stash this talkgroup since we're here anyway
                        mSession.Database.getIncidentDatabaseWorker().updateIncident(defineIncidentNet);
                    }
                    else
                    {
                        // Make sure we tell the API this is an incident!
                        defineIncidentNet.Type = Incident.EType.INCIDENT;

                        // Stash incident away!
                        mSession.Database.getIncidentDatabaseWorker().updateIncident(defineIncidentNet);
                    }

                    // This line runs only after the database update returned, so listeners of the
                    // produced message see the enriched Type and Creator.
                    mSession.broadcastMessage(new ProducedDefineIncident(defineIncidentNet));
                }
                catch(ServiceException e)
                {
                    mSession.ErrorController.OnError(CApiErrorListener.RECEIVE_ERROR, "IncidentListner - handleDefineIncidentNet() - Problem with communicating to TIM", new ServiceException(e));
                }
            }
        }

        public void Shutdown(string reason)
        {
            // Do nothing
        }
    }
}
