/*
 * Forwards events for one incident net to an IIncidentInstanceListener that is held only through a
 * weak reference. Filter subscribes to conduit, member, incident, channel-selection and
 * text-message types. OnMessage drops everything unless the session is CONNECTED, then dispatches
 * by message type to a handler. Each handler compares the message's incident net id with
 * mIncidentId and does nothing on a mismatch or when the listener has been collected. Two
 * dictionaries keyed by conduit name remember which video conduits have been announced, so that
 * availability is reported once per conduit until it is removed. Database failures are reported
 * apart from other exceptions, and neither reaches the caller.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Session.Listeners
{
    public class IncidentInstanceMessageListener : IXmlMessageEventListener
    {
        /// <summary>
        /// Prefix for every generic error report; the listener's ToString text, or an empty string
        /// once it is collected, is appended.
        /// </summary>
        private const string ERROR_MSG = "Critical error in IncidentInstance callback: ";

        private IInternalSession mSession;
        private string mIncidentId;
        /// <summary>
        /// Weak so that this registration does not keep the listener alive. Once it is collected,
        /// every handler skips its callback, but this instance stays registered with the session.
        /// </summary>
        private WeakReference mReference;
        /// <summary>
        /// Conduit name to conduit type, filled only when a video conduit is announced; conduit
        /// removals are acted on only for names found here.
        /// </summary>
        private Dictionary<string, IncidentConduitType> mConduits;
        /// <summary>
        /// Conduit name to "already announced" flag. A missing name reads as false, so the first
        /// update for a video conduit is reported.
        /// </summary>
        private Dictionary<string, bool> mVnics;

        public IncidentInstanceMessageListener(IEPSession session, string incidentId, IIncidentInstanceListener listener)
        {
            mSession = (IInternalSession)session;
            mIncidentId = incidentId;
            // The listener is not stored directly; a caller must keep its own strong reference for
            // callbacks to continue.
            mReference = new WeakReference(listener);
            mConduits = new Dictionary<string, IncidentConduitType>();
            mVnics = new Dictionary<string, bool>();
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter()
                .addMessageType(MessageType.ConduitDatagram)
                .addMessageType(MessageType.ConduitFlowStatus)
                .addMessageType(MessageType.UpdateIncidentNetConduit)
                .addMessageType(MessageType.RemoveIncidentNetConduit)
                .addMessageType(MessageType.UpdateIncidentNetMember)
                .addMessageType(MessageType.PRODUCED_RemoveIncidentMember)
                .addMessageType(MessageType.RemoveIncidentNet)
                .addMessageType(MessageType.RequestExternalChannelSelection)
                .addMessageType(MessageType.PRODUCED_TextMessage);
        }

        public void OnMessage(XmlEventMessage message)
        {
            // Messages that arrive while the session is not CONNECTED are discarded, not queued.
            if (mSession == null || SessionStatus.CONNECTED != mSession.SessionStatus)
                return;

            // The casts in the switch rely on each MessageType value belonging to the matching
            // message class; types outside the switch are ignored.
            if (message?.Message != null)
            {
                MessageType type = message.Message.getMessageType();
                switch (type)
                {
                    case MessageType.ConduitDatagram:
                        handleConduitDatagram((ConduitDatagram)message.Message);
                        break;
                    case MessageType.ConduitFlowStatus:
                        handleConduitFlowStatus((ConduitFlowStatus)message.Message);
                        break;
                    case MessageType.UpdateIncidentNetConduit:
                        handleUpdateIncidentNetConduit((UpdateIncidentNetConduit)message.Message);
                        break;
                    case MessageType.RemoveIncidentNetConduit:
                        handleRemoveIncidentNetConduit((RemoveIncidentNetConduit)message.Message);
                        break;
                    case MessageType.PRODUCED_RemoveIncidentMember:
                        handleRemoveIncidentNetMember((ProducedRemoveIncidentMember)message.Message);
                        break;
                    case MessageType.UpdateIncidentNetMember:
                        handleUpdateIncidentNetMember((UpdateIncidentNetMember)message.Message);
                        break;
                    case MessageType.RemoveIncidentNet:
                        handleRemoveIncidentNet((RemoveIncidentNet)message.Message);
                        break;
                    case MessageType.RequestExternalChannelSelection:
                        handleRequestExternalChannelSelection((RequestExternalChannelSelection)message.Message);
                        break;
                    case MessageType.PRODUCED_TextMessage:
                        handleTextMessage((ProducedTextMessage)message.Message);
                        break;
                }
            }
        }

        /// <summary>
        /// Nothing is released here; the instance unregisters itself only when its incident net is
        /// removed.
        /// </summary>
        public void Shutdown(string reason)
        {
        }

        private void handleRemoveIncidentNet(RemoveIncidentNet incidentNet)
        {
            try
            {
                // Ordinal string equality, so ids that differ only in case are treated as
                // different incidents.
                if (mIncidentId == incidentNet.IncidentNetId)
                {
                    // Unregisters before notifying, so the removal is reported even if the
                    // listener has already been collected.
                    mSession.removeListener(this);
                    if (mReference.Target is IIncidentInstanceListener listener)
                        listener.OnIncidentDeleted();
                }
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        private void handleRemoveIncidentNetMember(ProducedRemoveIncidentMember member)
        {
            try
            {
                // Calls Equals on mIncidentId, so it must be non-null here. The removal message
                // itself is passed to the listener without a database lookup.
                if (mIncidentId.Equals(member.IncidentNetId))
                {
                    if (mReference.Target is IIncidentInstanceListener incidentInstanceListener)
                        incidentInstanceListener.OnRemoveMember(member);
                }
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        private void handleUpdateIncidentNetMember(UpdateIncidentNetMember member)
        {
            // The id check is outside the try, so only the lookup and the callback are covered by
            // the error reporting.
            if (mIncidentId.Equals(member.IncidentNetId))
            {
                try
                {
                    // The listener gets the member record reloaded from the database by endpoint
                    // and incident, not the update message.
                    if (mReference.Target is IIncidentInstanceListener incidentInstanceListener)
                        incidentInstanceListener.OnUpdateMember(
                            mSession.Database.getIncidentDatabaseWorker()
                                .findIncidentMember(member.EndpointId, mIncidentId));
                }
                catch (DaoException err)
                {
                    mSession.ErrorController.OnError(6,
                        "Database problem in IncidentInstanceMessageListener handleUpdateIncidentNetMember!", err);
                }
                catch (Exception err)
                {
                    mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                        ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
                }
            }
        }

        protected void handleRemoveIncidentNetConduit(RemoveIncidentNetConduit conduit)
        {
            try
            {
                // A removal is acted on only when the name was first recorded by an update, so
                // removals for conduits never announced here produce no callback.
                if (conduit.Name != null && mConduits.TryGetValue(conduit.Name, out IncidentConduitType conduitType) &&
                    mIncidentId == conduit.IncidentNetId)
                {
                    // Only video conduits are tracked. Clearing the mVnics entry lets a later
                    // update for the same name announce the video again.
                    if (mReference.Target is IIncidentInstanceListener listener &&
                        conduitType == IncidentConduitType.VIDEO)
                    {
                        mVnics.Remove(conduit.Name);
                        listener.OnVideoUnavailable(conduit.Name);
                    }
                }
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        protected void handleUpdateIncidentNetConduit(UpdateIncidentNetConduit conduit)
        {
            try
            {
                // Only video conduits for this incident are considered; the type is matched
                // ignoring case. Example: update "cam1" gives OnVideoAvailable, a second update
                // "cam1" gives nothing, removing "cam1" gives OnVideoUnavailable, and a new update
                // "cam1" announces it again.
                if ("video".Equals(conduit.Type, StringComparison.OrdinalIgnoreCase) && mIncidentId == conduit.IncidentNetId)
                {
                    mVnics.TryGetValue(conduit.Name, out bool isActive);
                    if (!isActive)
                    {
                        // The flags are set before the listener check, so a conduit is marked
                        // announced even when no listener is alive to receive it.
                        mVnics[conduit.Name] = true;
                        mConduits[conduit.Name] = IncidentConduitType.VIDEO;
                        if (mReference.Target is IIncidentInstanceListener listener)
                        {
                            // The callback receives the conduit record read from the database by
                            // incident and name, not the update message.
                            listener.OnVideoAvailable(mSession.Database.getIncidentDatabaseWorker()
                                .findIncidentNetConduit(mIncidentId, conduit.Name));
                        }
                    }
                }
            }
            catch (DaoException err)
            {
                mSession.ErrorController.OnError(6,
                    "Database issue in IncidentInstance handleUpdateIncidentNetConduit", err);
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        protected void handleConduitFlowStatus(ConduitFlowStatus conduit)
        {
            try
            {
                // Only the "radio" and "icom" conduits, in any case, raise audio events; other
                // conduits for this incident are ignored.
                if (mIncidentId == conduit.IncidentNetId)
                {
                    if ("radio".Equals(conduit.Conduit, StringComparison.OrdinalIgnoreCase) ||
                        "icom".Equals(conduit.Conduit, StringComparison.OrdinalIgnoreCase))
                    {
                        if (mReference.Target is IIncidentInstanceListener listener)
                        {
                            // Status for this session's own endpoint is reported as transmit
                            // state; status for any other endpoint is reported as receive state
                            // for that endpoint.
                            if (mSession.SessionData.EndpointId == conduit.EndpointId)
                            {
                                // TxEnable is nullable. true starts transmitting, false stops it,
                                // and null raises neither event. Example: conduit "icom" with
                                // TxEnable false on the own endpoint gives
                                // OnAudioTransmittingStopped(AudioType.ICOM).
                                if (true == conduit.TxEnable)
                                {
                                    listener.OnAudioTransmitting(getAudioType(conduit.Conduit));
                                }
                                else if (conduit.TxEnable != null)
                                {
                                    listener.OnAudioTransmittingStopped(getAudioType(conduit.Conduit));
                                }
                            }
                            else
                            {
                                // Unlike the transmit case, a null RxActive is treated like false
                                // and raises OnAudioReceivedStopped.
                                if (conduit.RxActive != null && true == (bool)conduit.RxActive)
                                {
                                    // The sending endpoint is resolved from the database; lookup
                                    // failures arrive as DaoException in the first catch.
                                    Endpoint endpoint = mSession.Database.getEndpointDatabaseWorker()
                                        .findEndpoint(conduit.EndpointId);
                                    listener.OnAudioReceived(endpoint, getAudioType(conduit.Conduit));
                                }
                                else
                                {
                                    Endpoint endpoint = mSession.Database.getEndpointDatabaseWorker()
                                        .findEndpoint(conduit.EndpointId);
                                    listener.OnAudioReceivedStopped(endpoint, getAudioType(conduit.Conduit));
                                }
                            }
                        }
                    }
                }
            }
            catch (DaoException err)
            {
                mSession.ErrorController.OnError(6,
                    "Database issue in IncidentInstance handleConduitFlowStatus", err);
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        protected void handleConduitDatagram(ConduitDatagram datagram)
        {
            try
            {
                if (mIncidentId == datagram.IncidentNetId)
                {
                    if (mReference.Target is IIncidentInstanceListener listener &&
                        datagram.Object != null && "file" == datagram.Conduit)
                    {
                        BaseFile file = datagram.Object;
                        switch (file.getMessageType())
                        {
                            case MessageType.FileAvailableNotification:
                                // Availability and download updates pass the reloaded
                                // IncidentFile, but unavailability passes only the identifier,
                                // with no database lookup.
                                listener.OnFileAvailable(
                                    mSession.Database.getIncidentDatabaseWorker().findIncidentFile(file.Identifier));
                                break;
                            case MessageType.FileUnavailableNotification:
                                listener.OnFileUnavailable(file.Identifier);
                                break;
                            case MessageType.FileDownloadResponse:
                                listener.OnFileUpdate(
                                    mSession.Database.getIncidentDatabaseWorker().findIncidentFile(file.Identifier));
                                break;
                        }
                    }
                }
            }
            catch (DaoException err)
            {
                mSession.ErrorController.OnError(6,
                    "Database issue in IncidentInstance handleConduitDatagram", err);
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        protected void handleRequestExternalChannelSelection(RequestExternalChannelSelection message)
        {
            try
            {
                if (mIncidentId == message.IncidentNetId)
                {
                    if (mReference.Target is IIncidentInstanceListener listener)
                    {
                        // The requesting endpoint is resolved from the database and passed along
                        // with the channel list exactly as received.
                        Endpoint endpoint = mSession.Database.getEndpointDatabaseWorker()
                            .findEndpoint(message.EndpointId);
                        listener.OnRequestExternalChannel(endpoint, message.Channels);
                    }
                }
            }
            catch (DaoException err)
            {
                mSession.ErrorController.OnError(6,
                    "Database issue in IncidentInstance handleRequestExternalChannelSelection", err);
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        protected void handleTextMessage(ProducedTextMessage message)
        {
            try
            {
                TextMessage textMessage = message.TextMessage;
                if (textMessage != null)
                {
                    // The incident id is read from the inner TextMessage; a message without one is
                    // dropped silently.
                    if (mIncidentId == textMessage.IncidentNetId)
                    {
                        if (mReference.Target is IIncidentInstanceListener listener)
                            listener.OnNewTextMessage(textMessage);
                    }
                }
            }
            catch (Exception err)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    ERROR_MSG + (mReference.Target as IIncidentInstanceListener), new ServiceException(err));
            }
        }

        /// <summary>
        /// Maps a conduit name, ignoring case: "radio" gives AudioType.TX, "icom" gives
        /// AudioType.ICOM, and anything else, including null, stays UNKNOWN.
        /// </summary>
        private AudioType getAudioType(string conduit)
        {
            AudioType type = AudioType.UNKNOWN;
            if ("radio".Equals(conduit, StringComparison.OrdinalIgnoreCase))
            {
                type = AudioType.TX;
            }

            if ("icom".Equals(conduit, StringComparison.OrdinalIgnoreCase))
            {
                type = AudioType.ICOM;
            }

            return type;
        }
    }
}
