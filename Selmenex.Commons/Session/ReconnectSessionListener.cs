/*
 * Reacts to connection errors by trying to restore the session. onError filters for five
 * connection-failure error types, marks the session RECONNECTING and broadcasts
 * ClientReconnecting. A local instance then reconnects directly, while a remote one first checks
 * with the connection server that the session is still valid. On success the session reconnects
 * and ClientReconnected is broadcast. A rejected session or an unreachable server reports
 * VALIDATION_FAILURE and shuts the session down with a matching DisconnectReason.
 */
using Selmenex.Commons.Http;
using Selmenex.Commons.Service;
using Selmenex.Commons.Util;
using Selmenex.Commons.Xml.Message.Client;
using System;
using System.Net;
using System.Threading;

namespace Selmenex.Commons.Session
{
    public class ReconnectSessionListener
    {
        /// <summary>
        /// Number of validation attempts, made about a second apart.
        /// </summary>
        private static readonly int RETRY = 20;

        private IInternalSession mEpswSession;
        private IRestURL mRestUrl;

        /// <summary>
        /// Blocks nested attempts while one is in progress; only reconnectEpsw clears it.
        /// </summary>
        private bool mIsReconnecting;

        internal ReconnectSessionListener(IEPSession epswSession, IRestURL restUrl)
        {
            mEpswSession = (IInternalSession)epswSession;
            mRestUrl = restUrl;
        }

        public void onError(int type, string message, ServiceException serviceException)
        {
            // Errors are ignored while a reconnect is running, and once the session is stopping or
            // stopped.
            if (!mIsReconnecting &&
                SessionStatus.STOPPED != mEpswSession.SessionStatus &&
                    SessionStatus.STOPPING != mEpswSession.SessionStatus &&
                        SessionStatus.RECONNECTING != mEpswSession.SessionStatus)
            {
                if ((CApiErrorListener.CONNECTION_RESET_BY_PEER == type) ||
                    (CApiErrorListener.CRITICAL_ERROR_MESSAGE_SOCKET_INTERRUPT == type) ||
                        (CApiErrorListener.SOCKET_STREAM_FAILURE == type) ||
                            (CApiErrorListener.KEEP_ALIVE_TIMEOUT_ERROR == type) ||
                                (CApiErrorListener.CONNECTION_FAILURE_DETECTED == type))
                {
                    mIsReconnecting = true;
                    mEpswSession.SessionStatus = SessionStatus.RECONNECTING;
                    mEpswSession.broadcastMessage(new ClientReconnecting());

                    // A local instance reconnects without asking the connection server.
                    if (mEpswSession.Connection.LocalInstance)
                    {
                        reconnectEpsw();
                    }
                    else
                    {
                        if (mRestUrl != null && mRestUrl.Url != null)
                        {
                            for (int i = 0; i < RETRY; i++)
                            {
                                try
                                {
                                    HttpURLConnection connection = mRestUrl.getValidateConnection();
                                    connection.Accept = "application/json";
                                    connection.AddHeader("X-SelmenexEdge-UserAgent", mEpswSession.Connection.UserAgent);
                                    connection.RequestResponseTimeout = mEpswSession.Connection.Timeout;
                                    connection.ReadWriteTimeout = mEpswSession.Connection.Timeout;

                                    connection.SendRequest();
                                    // Any status other than 200 OK counts as a session the server
                                    // no longer accepts, and it is not retried.
                                    if (connection.ResponseCode != HttpStatusCode.OK)
                                    {
                                        invalidSession();
                                    }
                                    else
                                    {
                                        reconnectEpsw();
                                    }
                                    // Any answered request ends the loop, whether the session was
                                    // valid or not. Only the three exception types below lead to
                                    // another try; other exceptions leave onError.
                                    break;
                                }
                                catch (Exception e) when (e is LoginException || e is System.IO.IOException || e is UriFormatException)
                                {
                                    // Example: with RETRY at 20, the twentieth failure (i = 19)
                                    // gives up, after roughly 20 seconds of sleeps plus any
                                    // request timeouts.
                                    if (i + 1 >= RETRY)
                                    {
                                        invalidCouldNotReachCs();
                                    }
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void reconnectEpsw()
        {
            // reconnect completes before ClientReconnected is broadcast and before the flag is
            // cleared.
            mEpswSession.reconnect();
            mEpswSession.broadcastMessage(new ClientReconnected());
            mIsReconnecting = false;
        }

        private void invalidSession()
        {
            string reason = "Session is no longer valid, you will need to relogin!";
            mEpswSession.ErrorController.OnError(CApiErrorListener.VALIDATION_FAILURE, reason, new ServiceException(reason));
            mEpswSession.internalShutdown(DisconnectReason.INVALID_SESSION, reason);
        }

        private void invalidCouldNotReachCs()
        {
            string reason = "Could not validate session during retry period, you will need to relogin!";
            mEpswSession.ErrorController.OnError(CApiErrorListener.VALIDATION_FAILURE, reason, new ServiceException(reason));
            mEpswSession.internalShutdown(DisconnectReason.RECONNECT_TIMEOUT, reason);
        }
    }
}
