/*
 * Implements an incident instance by combining an endpoint-management helper and a
 * media-management helper, both built in the constructor with the same session and incident net
 * id, and by handling video, files, text-message reads and listeners itself. Most public calls
 * either delegate straight to a helper or first run a check (endpoint not null, incident of type
 * INCIDENT, controllable channel, local runtime) and then delegate. Results arrive as outgoing
 * session messages whose replies callers follow through listeners, which this class records in
 * mListeners and registers or removes on the session in pairs. The instance passes itself to its
 * listeners and to the FTP manager as their controller.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Ftp;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Session.Listeners;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session
{
    internal class IncidentInstanceImpl :
        IIncidentInstance, 
        Session.Listeners.IIncidentListenerController
    {
        /// <summary>
        /// Conduit name placed on cancel-download datagrams.
        /// </summary>
        private const string FILE = "file";
        private string mIncidentNetId;
        private IInternalSession mSession;
        private IncidentInstanceEndpointManagement mEndpointManagement;
        private IncidentInstanceMediaManagement mMediaManagement;
        /// <summary>
        /// Listeners this instance knows about. addListener, startVideoTransmission and
        /// videoRequestStream add here and register on the session together, and removeListener
        /// removes from both; the constructor's listener is only added to this list.
        /// </summary>
        private List<IXmlMessageEventListener> mListeners = new List<IXmlMessageEventListener>();

        /// <summary>
        /// The session must implement IInternalSession; both helpers receive the already cast
        /// session and the same id, so all three objects act on one incident.
        /// </summary>
        public IncidentInstanceImpl(IEPSession session, string incidentNetId,
                                    IncidentInstanceMessageListener listener)
        {
            mIncidentNetId = incidentNetId;
            mSession = (IInternalSession)session;
            mListeners.Add(listener);
            
            mEndpointManagement = new IncidentInstanceEndpointManagement(mSession, mIncidentNetId);
            mMediaManagement = new IncidentInstanceMediaManagement(mSession, mIncidentNetId);
        }
        #region IIncidentManager
        public string Id
        {
            get { return mIncidentNetId; }
        }

        /// <summary>
        /// Reads the incident from the database on every call; nothing is cached here.
        /// </summary>
        public Incident getIncident() {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findIncident(mIncidentNetId);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to get an incident associated with this IncidentInstance",
                   e, IncidentException.EType.NO_CONNECTION);
            }
        }

        public List<IncidentMember> getMembers(EndpointFilter endpointFilter = null,
               EndpointOrderBy orderBy = null) {
            return mEndpointManagement.getMembers(endpointFilter, orderBy);
        }

        public void removeEndpointFromIncident(string endpointId) {
            mEndpointManagement.removeEndpointFromIncident(endpointId);
        }

        /// <summary>
        /// Rejects a null Endpoint or null EndpointId with INVALID_ENDPOINT before delegating to
        /// the string overload.
        /// </summary>
        public void removeEndpointFromIncident(Endpoint endpoint) {
            validateEndpoint(endpoint);
            removeEndpointFromIncident(endpoint.EndpointId);
        }

        /// <summary>
        /// Only channel resources marked controllable may be moved; see
        /// validateEndpointIsControllableResource.
        /// </summary>
        public void moveMember(string endpointId, string destinationIncidentId) {
            validateEndpointIsControllableResource(endpointId);
            mEndpointManagement.moveMember(endpointId, destinationIncidentId);
        }
        public void leaveIncident() {
            mEndpointManagement.leaveIncident();
        }
        /// <summary>
        /// Invites are allowed only for incidents of type INCIDENT; other types fail with
        /// INVALID_TYPE before any message is sent.
        /// </summary>
        public void inviteEndpointToIncident(string endpointId) {
            validateIncidentType();
            mEndpointManagement.inviteEndpointToIncident(endpointId);
        }
        public void inviteEndpointToIncident(Endpoint endpoint) {
            validateEndpoint(endpoint);
            inviteEndpointToIncident(endpoint.EndpointId);
        }

        public void inviteTnicToIncident(string endpointId, string telno) {
            validateIncidentType();
            mEndpointManagement.inviteTnicToIncident(endpointId, telno);
        }
        public void inviteTnicToIncident(Endpoint endpoint, string telno) {
            validateEndpoint(endpoint);
            inviteTnicToIncident(endpoint.EndpointId, telno);
        }

        /// <summary>
        /// No check here; the Endpoint is used only for its id.
        /// </summary>
        public void sendDtmfDigit(Endpoint endpoint, string digit) {
            sendDtmfDigit(endpoint.EndpointId, digit);
        }
        public void sendDtmfDigit(string endpointId, string digit) {
            mEndpointManagement.sendDtmfDigit(endpointId, digit);
        }

        public void sendRadioMonitorRequest(string endpointId, bool enabled) {
            mEndpointManagement.sendRadioMonitorRequest(endpointId, enabled);
        }

        public void sendTextMessage(string message) {
            mMediaManagement.sendTextMessage(message);
        }

        /// <summary>
        /// "radio" and "icom" are the conduit names the media helper writes into ConduitFlowStatus,
        /// and match the names audioSelect maps AudioType to.
        /// </summary>
        public void audioTxTransmission(bool enabled) {
            audioTransmission(enabled, "radio");
        }

        public void audioIcomTransmission(bool enabled) {
            audioTransmission(enabled, "icom");
        }

        /// <summary>
        /// Allowed only when the connection has no ConnectionServerUrl; otherwise
        /// CONFIGURATION_EXCEPTION is thrown and nothing is sent.
        /// </summary>
        public void audioSelect(AudioType type, bool selected) {
            validateLocalRuntime();
            mMediaManagement.audioSelect(type, selected);
        }

        /// <summary>
        /// Muting sends RxEnable false on the named conduit, so it stops reception, not
        /// transmission.
        /// </summary>
        public void muteTxAudio(bool mute) {
            muteAudio(mute, "radio");
        }

        public void muteIcomAudio(bool mute) {
            muteAudio(mute, "icom");
        }

        

        /// <summary>
        /// Offers our video by asking the server to create a video conduit named after the
        /// connection's Ivnic, with the SDP in its description; stopVideoTransmission deletes the
        /// conduit with the same name. A null sdp fails with NULLREFERENCE before anything is sent.
        /// </summary>
        public void startVideoTransmission(string sdp, IVideoShareListener callback) {
            if (sdp == null) {
                throw new IncidentException("SDP cannot be null when calling startVideoTransmission",
                        IncidentException.EType.NULLREFERENCE);

            }
            try {
                CreateIncidentNetConduit cnic = new CreateIncidentNetConduit();
                // XCData.ToString wraps the text as <![CDATA[...]]>, so markup characters and line
                // breaks in the SDP are carried as character data.
                cnic.Description = new System.Xml.Linq.XCData(sdp).ToString();
                cnic.IncidentNetId = mIncidentNetId;
                cnic.Name = mSession.Connection.Ivnic;
                cnic.Type = "video";
                mSession.sendMessage(cnic);
                // The listener is created only after the send succeeded, so a failed send leaves
                // nothing registered; with a null callback no listener is kept at all.
                if (callback != null) {
                    var listener = new VideoShareMessageListener(mSession, mIncidentNetId, callback, this);
                    mListeners.Add(listener);
                    mSession.registerListener(listener);
                }
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send message", e, IncidentException.EType.NO_CONNECTION);
            }
        }
        /// <summary>
        /// Uses the same Ivnic name as startVideoTransmission; any VideoShareMessageListener added
        /// there stays registered after this call.
        /// </summary>
        public void stopVideoTransmission() {
            try {
                DeleteIncidentNetConduit dinc = new DeleteIncidentNetConduit();
                dinc.IncidentNetId = mIncidentNetId;
                dinc.Name = mSession.Connection.Ivnic;
                mSession.sendMessage(dinc);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send a stopVideoTransmission to the server", e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Always uses this instance's incident id for the channel selection.
        /// </summary>
        public void selectExternalChannel(Endpoint endpoint, ChannelSelection channelSelection) {
            mEndpointManagement.selectExternalChannel(endpoint.EndpointId, mIncidentNetId, channelSelection);
        }

        /// <summary>
        /// Unlike the helpers' reads, this catches DaoException, not ServiceException.
        /// </summary>
        public List<TextMessage> getTextMessages() {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findTextMessages(mIncidentNetId);
            } catch (DaoException e) {
                throw new IncidentException("Could not get text messages for: " + mIncidentNetId, e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        public List<IncidentFile> getIncidentFiles() {
            try {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentFiles(mIncidentNetId);
            } catch (DaoException e) {
                throw new IncidentException("couldn't get files for: " + mIncidentNetId, e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Starts an upload and returns the IncidentFile describing it, in state UPLOADING, once
        /// sendFile returns; the FTP manager gets this instance as controller for the transfer.
        /// </summary>
        public IncidentFile shareFile(string file, IFileProgress fileProgress) {
            IncidentFile incidentFile = new IncidentFile();
            string identity;
            try {
                // A fresh GUID is drawn until the incident database has no file with that
                // identifier, so the new id does not collide with a stored one.
                identity = Guid.NewGuid().ToString();
                while (mSession.Database.getIncidentDatabaseWorker().findIncidentFile(identity) != null) {
                    identity = Guid.NewGuid().ToString();
                }
                incidentFile.State = IncidentFile.EState.UPLOADING;
                incidentFile.Identifier = identity;
                incidentFile.IncidentId = mIncidentNetId;
                // Only the file name is kept as the title, e.g. a path ending in reports\site.png
                // gives "site.png".
                incidentFile.Title = System.IO.Path.GetFileName(file);
                // The source endpoint record is looked up for our own endpoint id; the id is also
                // stored separately in SourceEndpointId.
                incidentFile.SourceEndpoint = mSession.Database.getEndpointDatabaseWorker().findEndpoint(
                        mSession.SessionData.EndpointId);
                incidentFile.SourceEndpointId = mSession.SessionData.EndpointId;
                mSession.FtpManager.sendFile(new System.IO.FileInfo(file), fileProgress, incidentFile, this);
            } catch (ServiceException e) {
                throw new IncidentException("Could not send ShareFile request to the server", e,
                        IncidentException.EType.NO_CONNECTION);
                
            }
            incidentFile.Identifier = identity;
            return incidentFile;
        }

        public void unshareFile(IncidentFile file) {
            try {
                // The builder receives the session and the file and produces the unshare message.
                mSession.sendMessage(new FileUnshareRequest.Builder(mSession, file).build());
            } catch (ServiceException e) {
                throw new IncidentException("Could not send unshareFile request to the server", e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// The transfer is carried out by the FTP manager, with this instance as controller.
        /// </summary>
        public void downloadFile(IncidentFile file, string destinationFile, IFileProgress fileProgress) {
            try {
                mSession.FtpManager.retrieveFile(file, destinationFile, fileProgress, this);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send download file request", e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Wraps a FileCancelDownloadRequest, keyed by the file's identifier and source endpoint,
        /// in a datagram on the "file" conduit sent from our own endpoint.
        /// </summary>
        public void cancelDownloadFile(IncidentFile file) {
            try {
                var fileCancelDownloadRequest = new FileCancelDownloadRequest();
                fileCancelDownloadRequest.Identifier = file.Identifier;
                fileCancelDownloadRequest.SourceEndpointId = file.SourceEndpointId;
                var conduitDatagram = new ConduitDatagram {
                    IncidentNetId = mIncidentNetId,
                    Object = fileCancelDownloadRequest,
                    SourceEndpointId = mSession.SessionData.EndpointId,
                    Conduit = FILE
                };
                mSession.sendMessage(conduitDatagram);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send cancel download request to the server", 
                        e, IncidentException.EType.NO_CONNECTION);                
            }
        }
        
        /// <summary>
        /// Returns conduits of every type; getConduitsWithType narrows by type.
        /// </summary>
        public List<UpdateIncidentNetConduit> getConduits() {
            return mEndpointManagement.getConduits();
        }
        
        public UpdateIncidentNetConduit getConduit(IncidentMember member) {
            return mEndpointManagement.getConduit(member);
        }

        

        public List<UpdateIncidentNetConduit> getConduitsWithType(IncidentConduitType type) {
            return mEndpointManagement.getConduitsWithType(type);
        }

        

        /// <summary>
        /// The conduit's Name is the conduit to receive; a null conduit or null Name fails with
        /// INVALID_CONDUIT.
        /// </summary>
        public void videoRequestStream(UpdateIncidentNetConduit conduit, IVideoReceiveListener callback) {
            validateVideoConduit(conduit);
            videoRequestStream(conduit.Name, callback);
        }

        /// <summary>
        /// For a member, its endpoint id is used as the conduit name; a null member or null id
        /// fails with INVALID_ENDPOINT.
        /// </summary>
        public void videoRequestStream(IncidentMember member, IVideoReceiveListener callback) {
            validateMember(member);
            videoRequestStream(member.EndpointId, callback);
        }

        public void videoStopStream(UpdateIncidentNetConduit conduit) {
            validateVideoConduit(conduit);
            videoStopStream(conduit.Name);
        }

        public void videoStopStream(IncidentMember member) {
            validateMember(member);
            videoStopStream(member.EndpointId);
        }

        /// <summary>
        /// Removes from the local list and unregisters from the session; the session's
        /// removeListener is called even for a listener not in the list.
        /// </summary>
        public void removeListener(IXmlMessageEventListener listener) {
            mListeners.Remove(listener);
            mSession.removeListener(listener);
        }

        public void addListener(IXmlMessageEventListener listener) {
            mListeners.Add(listener);
            mSession.registerListener(listener);
        }
        #endregion

        #region IIncident validation
        /// <summary>
        /// Throws INVALID_INCIDENT if the incident is missing, INVALID_TYPE if its type is not
        /// INCIDENT, and NO_CONNECTION on a DaoException; returns normally only for an existing
        /// INCIDENT.
        /// </summary>
        private void validateIncidentType() {
            try {
                Incident incident = mSession.Database.getIncidentDatabaseWorker().findIncident(mIncidentNetId);
                if (incident != null) {
                    if (incident.Type != Incident.EType.INCIDENT) {
                        throw new IncidentException(
                                string.Format("Incident type is {0}, try using talkgroup manager instead",
                                incident.Type), IncidentException.EType.INVALID_TYPE);
                    }
                } else {
                    throw new IncidentException("Incident is no longer in database - invalid incident",
                            IncidentException.EType.INVALID_INCIDENT);
                }
            } catch (DaoException e) {
                throw new IncidentException("Error communicating with database.", e, 
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        private void validateVideoConduit(UpdateIncidentNetConduit conduit) {
            if (conduit == null) {
                throw new IncidentException("UpdateIncidentNetConduit is not valid, reason: null", 
                        IncidentException.EType.INVALID_CONDUIT);
            }
            if (conduit.Name == null) {
                throw new IncidentException("UpdateIncidentNetConduit is not valid: " + conduit.ToString(), 
                        IncidentException.EType.INVALID_CONDUIT);
            }
        }

        private void validateMember(IncidentMember incidentMember) {
            if (incidentMember == null) {
                throw new IncidentException("IncidentMember is not valid, reason: null",
                    IncidentException.EType.INVALID_ENDPOINT);
            }
            if (incidentMember.EndpointId == null) {
                throw new IncidentException("IncidentMember is not valid: " + incidentMember.ToString(),
                    IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        private void validateEndpoint(Endpoint endpoint) {
            if (endpoint == null) {
                throw new IncidentException("Invalid Endpoint, reason: null",
                        IncidentException.EType.INVALID_ENDPOINT);
            }
            if (endpoint.EndpointId == null) {
                throw new IncidentException("Invalid Endpoint, reason: null endpointId",
                        IncidentException.EType.INVALID_ENDPOINT);
            }
        }

        /// <summary>
        /// A non-null ConnectionServerUrl marks a connection that audioSelect refuses.
        /// </summary>
        private void validateLocalRuntime() {
            if (mSession.Connection.ConnectionServerUrl != null) {
                throw new IncidentException("Not a local EPSW instance", 
                        IncidentException.EType.CONFIGURATION_EXCEPTION);
            }
        }

        /// <summary>
        /// A DaoException leaves endpoint null, so a database failure is reported as an invalid
        /// resource rather than a connection error. The endpoint must exist, be of type CHAN and
        /// have Controllable set to true; a null Controllable counts as not controllable.
        /// </summary>
        private void validateEndpointIsControllableResource(string endpointId) {
            Endpoint endpoint = null;
            try {
                endpoint = mSession.Database.getEndpointDatabaseWorker().findEndpoint(endpointId);
            } catch (DaoException) {
                //We could throw Dao exception, but they arent expecting that
            }
            if (endpoint == null 
                || Endpoint.EType.CHAN != endpoint.Type 
                || !endpoint.Controllable.HasValue
                || !endpoint.Controllable.Value) {
                throw new IncidentException(endpointId + " is not a valid resource",
                        IncidentException.EType.INVALID_ENDPOINT);
            }
        }
        #endregion

        #region IInternalSession Send Messages
        private void audioTransmission(bool enabled, string type) {
            mMediaManagement.audioTransmission(enabled, type);
        }

        private void muteAudio(bool mute, string type) {
            mMediaManagement.muteAudio(mute, type);
        }

        /// <summary>
        /// The listener is registered before the request is sent, so a reply that arrives at once
        /// is not missed. If the send fails, the listener is removed again.
        /// </summary>
        private void videoRequestStream(string conduitName, IVideoReceiveListener callback) {
            VideoReceiveMessageListener listener = null;
            if (callback != null) {
                listener = new VideoReceiveMessageListener(
                    mSession, 
                    callback, mIncidentNetId, conduitName, this);
                mListeners.Add(listener);
                mSession.registerListener(listener);
            }
            try {
                // Asks to receive (RxEnable true) the named conduit for our own endpoint.
                ConduitFlowStatus conduitFlowStatus = new ConduitFlowStatus {
                    IncidentNetId = mIncidentNetId,
                    EndpointId = mSession.SessionData.EndpointId,
                    Conduit = conduitName,
                    RxEnable = true
                };
                mSession.sendMessage(conduitFlowStatus);
            } catch (ServiceException e) {
                if (listener != null) {
                    mListeners.Remove(listener);
                    mSession.removeListener(listener);
                }
                throw new IncidentException("Unable to send videoRequestStream to EPSW", e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Sends the same message as videoRequestStream but with RxEnable false. Listeners added by
        /// videoRequestStream are not removed here.
        /// </summary>
        private void videoStopStream(string conduitName) {
            try {
                ConduitFlowStatus conduitFlowStatus = new ConduitFlowStatus {
                    IncidentNetId = mIncidentNetId,
                    EndpointId = mSession.SessionData.EndpointId,
                    Conduit = conduitName,
                    RxEnable = false
                };
                mSession.sendMessage(conduitFlowStatus);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send videoStopStream to EPSW", e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }
        #endregion
    }
}
