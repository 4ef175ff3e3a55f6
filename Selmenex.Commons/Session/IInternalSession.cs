/*
 * Extends IEPSession with what session internals share: the error controller, API connection,
 * database, marshaller and FTP manager, plus a settable handshake, status and session data. It
 * adds message broadcasting, two shutdown paths, one taking a DisconnectReason and suggested text
 * and one taking only a reason string, reconnect, and add and remove pairs for endpoint and
 * incident callbacks.
 */
using Selmenex.Commons.Dao;
using Selmenex.Commons.Ftp;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using System;

namespace Selmenex.Commons.Session {
  internal interface IInternalSession : IEPSession {
    IApiErrorListener ErrorController { get; }
    IApiConnection ApiConnection { get; }
    IDatabase Database { get; }
    IEpswMarshaller Marshaller { get; }
    SessionStatus SessionStatus { get; set; }
    IEndpointSessionData SessionData { get; set; }
    FtpClientManager FtpManager { get; }
    IHandshake Handshake { get; set; }

    void broadcastMessage(IMessage message);

    void internalShutdown(DisconnectReason reason, String suggestedMessage);
    void disconnectShutdown(String reason);

    void addEndpointCallback(IEndpointListener callback);
    void removeEndpointCallback(IEndpointListener callback);
    void registerInitialListeners();
    void reconnect();

    void removeIncidentCallback(IIncidentListener callback);
    void addIncidentCallback(IIncidentListener callback);
  }

}
