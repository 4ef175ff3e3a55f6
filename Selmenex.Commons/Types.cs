/*
 * Declares the client-facing contracts of the endpoint session. An ILoginBuilder is filled through
 * write-only properties and then creates an ILogin. ILogin.connect returns an IEPSession. The
 * session sends marshallable messages, manages XML message listeners and exposes incident,
 * endpoint and talkgroup managers. The incident manager hands out one IIncidentInstance per
 * incident for members, text, invitations, audio, video, files and conduits. DisconnectReason
 * lists the ways a session can end.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Data;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Session;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Ftp;
using Selmenex.Util;

namespace Selmenex.Commons
{
    /// <summary>
    /// Handles invitations, creates incidents, looks up incidents and members, and hands out
    /// per-incident instances.
    /// </summary>
    public interface IIncidentManager
    {
        void acceptInvite(Selmenex.Commons.Xml.Message.Client.Invitation invitation);
        void rejectInvite(Selmenex.Commons.Xml.Message.Client.Invitation invitation);
        void blockInvite(Selmenex.Commons.Xml.Message.Client.Invitation invitation);

        /// <summary>
        /// The method returns void, so the new incident can reach the caller only through the
        /// callback.
        /// </summary>
        void createIncident(String incidentName, Boolean secure, ICreateIncidentListener callback);

        Incident getIncidentById(String incidentId);

        IncidentMember getIncidentMember(String endpointId, String incidentId);
        List<IncidentMember> getIncidentMembers(String incidentId);

        List<Incident> getAllIncidents();
        /// <summary>
        /// Takes an endpoint id, unlike getAllIncidents, which takes no filter.
        /// </summary>
        List<Incident> getIncidents(string endpointId);
        /// <summary>
        /// Two overloads name the incident by its net id or by an Incident object, each with a
        /// listener for that instance.
        /// </summary>
        IIncidentInstance getIncidentInstance(String incidentNetId, IIncidentInstanceListener callback);

        IIncidentInstance getIncidentInstance(Incident incident, IIncidentInstanceListener callback);

        /// <summary>
        /// Listeners are added and removed in pairs, each passed by reference.
        /// </summary>
        void addIncidentCallback(IIncidentListener callback);
        void removeIncidentCallback(IIncidentListener callback);
    }
    /// <summary>
    /// Queries endpoints and agencies; most methods take an optional filter and ordering.
    /// </summary>
    public interface IEndpointManager
    {
        /// <summary>
        /// filter and orderBy default to null, so a bare call passes neither a filter nor an
        /// ordering.
        /// </summary>
        List<Endpoint> getAllEndpoints(EndpointFilter filter = null, EndpointOrderBy orderBy = null);
        Endpoint getEndpointById(String endpointId);
        List<INavigationNode> getAllAgencies(EndpointFilter filter = null, EndpointOrderBy orderBy = null);
        /// <summary>
        /// Advanced search takes lists of text terms and icon ids in place of an EndpointFilter.
        /// </summary>
        List<INavigationNode> advancedSearchAgencies(List<String> textSearch, List<String> iconId, EndpointOrderBy orderBy = null);
        List<Endpoint> advancedSearchEndpointsInAgency(String agencyName, List<String> iconId, EndpointOrderBy orderBy = null);
        List<Endpoint> getAllEndpointsByType(Endpoint.EType type, EndpointFilter filter = null, EndpointOrderBy orderBy = null);
        List<INavigationNode> getAllAgenciesWithType(Endpoint.EType type, EndpointFilter filter = null, EndpointOrderBy orderBy = null);
        List<Endpoint> getEndpointsInAgency(String agencyName, EndpointFilter filter = null, EndpointOrderBy orderBy = null);
        List<Endpoint> getEndpointsInAgencyWithType(String agencyName, Endpoint.EType type, EndpointFilter filter = null, EndpointOrderBy orderBy = null);

        void addEndpointCallback(IEndpointListener callback);
        void removeEndpointCallback(IEndpointListener callback);
    }
    /// <summary>
    /// Operations on one incident, whose id is Id: members, text messages, invitations, DTMF,
    /// audio, video, files and conduits.
    /// </summary>
    public interface IIncidentInstance
    {
        String Id { get; }
        Incident getIncident();
        List<IncidentMember> getMembers(EndpointFilter endpointFilter = null, EndpointOrderBy orderBy = null);

        void sendTextMessage(String message);
        void removeEndpointFromIncident(String endpointId);
        void removeEndpointFromIncident(Endpoint endpoint);
        /// <summary>
        /// Takes the id of the incident the member should move to.
        /// </summary>
        void moveMember(String endpointId, String destinationIncidentId);
        void leaveIncident();
        void inviteEndpointToIncident(String endpointId);
        void inviteEndpointToIncident(Endpoint endpoint);
        /// <summary>
        /// Invites by endpoint plus a telephone number string; the two overloads name the endpoint
        /// by id or by object.
        /// </summary>
        void inviteTnicToIncident(String endpointId, String telno);
        void inviteTnicToIncident(Endpoint endpoint, String telno);
        void sendDtmfDigit(Endpoint endpoint, String digit);
        void sendDtmfDigit(string endpointId, String digit);
        void sendRadioMonitorRequest(string endpointId, bool enabled);

        //Voice
        void audioTxTransmission(bool enabled);
        void audioIcomTransmission(bool enabled);
        void audioSelect(AudioType type, bool selected);
        void muteTxAudio(bool mute);
        void muteIcomAudio(bool mute);

        //Video
        void startVideoTransmission(string sdp, IVideoShareListener callback);
        void stopVideoTransmission();
        /// <summary>
        /// Video streams are requested by conduit or by member, and the videoStopStream overloads
        /// take the same two forms.
        /// </summary>
        void videoRequestStream(UpdateIncidentNetConduit conduit, IVideoReceiveListener callback);
        void videoRequestStream(IncidentMember member, IVideoReceiveListener callback);
        void videoStopStream(UpdateIncidentNetConduit conduit);
        void videoStopStream(IncidentMember member);
        /// <summary>
        /// Takes an Endpoint and a ChannelSelection; unlike most members here, it has no string-id
        /// overload.
        /// </summary>
        void selectExternalChannel(Endpoint endpoint, ChannelSelection channelSelection);

        List<TextMessage> getTextMessages();

        //File operations
        List<IncidentFile> getIncidentFiles();
        /// <summary>
        /// Takes a file path and a progress listener, and returns the IncidentFile that unshareFile
        /// and downloadFile later take.
        /// </summary>
        IncidentFile shareFile(String file, IFileProgress fileProgress);
        void unshareFile(IncidentFile file);
        void downloadFile(IncidentFile file, String destinationFile, IFileProgress fileProgress);
        /// <summary>
        /// Takes the same IncidentFile as downloadFile.
        /// </summary>
        void cancelDownloadFile(IncidentFile file);

        List<UpdateIncidentNetConduit> getConduits();
        UpdateIncidentNetConduit getConduit(IncidentMember member);
        /// <summary>
        /// Filters the conduit list by IncidentConduitType; getConduit picks the one for a single
        /// member.
        /// </summary>
        List<UpdateIncidentNetConduit> getConduitsWithType(IncidentConduitType type);
    }
    public enum DisconnectReason
    {
        UNKNOWN,                // Whatever
        EPSW_MESSAGE,           // epsw_disconnect message arrived
        SOCKET_NOT_ESTABLISHED, // First attempt to connect failed
        INVALID_SESSION,        // The server reported that our session id is unkown
        RECONNECT_TIMEOUT       // No reconnect before timeout resulted in failure
    }

    /// <summary>
    /// A live session: it sends marshallable messages, manages XML message listeners, exposes the
    /// three managers, status and capable roles, and can be shut down.
    /// </summary>
    public interface IEPSession
    {
        void sendMessage(IEpswMarshallable message);
        IEndpointSessionData SessionData { get; }
        ConnectionInfo Connection { get; }
        void shutdown();

        void registerListener(IXmlMessageEventListener listener);
        void removeListener(IXmlMessageEventListener listener);

        IIncidentManager IncidentManager { get; }
        IEndpointManager EndpointManager { get; }

        SessionStatus SessionStatus { get; }
        ITalkgroupManager TalkgroupManager { get; }

        List<Role> CapableRoles { get; }
        IPAddress LocalAddress { get; }

        /// <summary>
        /// Reports a network failure into the session with a NetworkFailureType and a text message.
        /// </summary>
        void networkFailure(NetworkFailureType type, String message);
    }

    /// <summary>
    /// Read-only data about the logged-in endpoint and its session settings.
    /// </summary>
    public interface IEndpointSessionData
    {
        String EndpointId { get; }
        String Agency { get; }
        String Location { get; }
        String Name { get; }
        String Controls { get; }
        String ApiVersion { get; }
        Selmenex.Commons.Xml.Message.Options Options { get; }
        String AllowedCapabilities { get; }
        /// <summary>
        /// Both keep-alive values are nullable uints, so an implementation can report no value for
        /// either.
        /// </summary>
        uint? KeepAliveTimeout { get; }
        uint? KeepAliveWait { get; }
    }
    /// <summary>
    /// Every property is write-only, so all settings must be assigned before createLoginImpl is
    /// called.
    /// </summary>
    public interface ILoginBuilder
    {
        Role Role { set; }
        IApiErrorListener ApiErrorListener { set; }
        List<IXmlMessageEventListener> InitialMessageListeners { set; }
        ISessionListener SessionListener { set; }

        ILogin createLoginImpl();
    }

    /// <summary>
    /// One connect overload takes a username, password and login server URL, the other takes none.
    /// Both return the session.
    /// </summary>
    public interface ILogin
    {
        IEPSession connect(String username, String password, String loginServerURL);
        IEPSession connect();
        void sendPasswordReset(String username, String loginServerURL);
        /// <summary>
        /// Takes an IFtpClient; the name marks it as optional.
        /// </summary>
        void setOptionalFtpClient(IFtpClient ftpClient);
    }
}
