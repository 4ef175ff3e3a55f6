using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Selmenex.Commons;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Stubs.InteropServer;

namespace Selmenex.Tests
{
    /// <summary>
    /// The server stand-in (stubs/InteropServer) with its own data file, on free loopback ports,
    /// and sign-in through LoginImplBuilder as a caller does it.
    /// </summary>
    public class ServerStandIn : IDisposable
    {
        public readonly InteropServer Server;

        /// <summary>
        /// The library and the plug-in wait on pool threads in many places; several sessions in
        /// one test process need more of them at once than the pool starts with.
        /// </summary>
        static ServerStandIn()
        {
            ThreadPool.SetMinThreads(64, 64);
        }

        public ServerStandIn(Action<ServerData> change = null)
        {
            ServerData data = ServerData.Load("server-data.json");
            data.ConnectionServerPort = data.GatewayPort = data.TimPort = data.FtpPort = 0;
            change?.Invoke(data);
            Server = new InteropServer(data);
        }

        public IEPSession SignIn(string user, string password, Role role, ISessionListener listener = null, IApiErrorListener errors = null)
        {
            ILogin login = new LoginImplBuilder { Role = role, SessionListener = listener, ApiErrorListener = errors }.createLoginImpl();
            return login.connect(user, password, Server.LoginAddress);
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        /// <summary>
        /// Waits until the condition holds, at most ten seconds.
        /// </summary>
        public static bool Eventually(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 10000);
        }
    }

    /// <summary>
    /// Records what a session tells its listener.
    /// </summary>
    public class RecordingSessionListener : ISessionListener
    {
        public readonly List<SessionStatus> Statuses = new List<SessionStatus>();
        public readonly BlockingCollection<object> Heard = new BlockingCollection<object>();

        public void OnStatusChange(SessionStatus status) { lock (Statuses) Statuses.Add(status); }

        public void OnSipAddrReceived(SipAddrReceived message) { Heard.Add(message); }

        public void OnConduitControlAssociation(ConduitControlAssociationStatus conduit) { }

        public void OnUserMessage(UserMessage message) { }

        public void OnInvite(Invitation invitation) { Heard.Add(invitation); }

        public void OnMissedInvite(string incidentId) { }

        public void OnCanceledInvite(string incidentId) { }

        public void OnDisconnect(DisconnectReason reason, string suggestedMessage) { Heard.Add(reason + ": " + suggestedMessage); }

        /// <summary>
        /// The next callback of the given kind, waiting at most ten seconds.
        /// </summary>
        public T Next<T>() where T : class
        {
            object heard;
            while (Heard.TryTake(out heard, 10000))
            {
                if (heard is T wanted) return wanted;
            }
            return null;
        }

        public void OnReconnecting() { }

        public void OnReconnected() { }
    }
}
