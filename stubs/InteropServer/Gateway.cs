// Part of the interoperability server stand-in (see Program.cs): the XML gateway. Each message on
// the TCP stream is framed "MLAPI/1.0", "Content-Length: n", a blank line, then <Message>...</Message>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Selmenex.Stubs.InteropServer
{
    public class Gateway : IDisposable
    {
        internal readonly InteropServer Server;
        private readonly TcpListener mListener;
        private readonly ConcurrentDictionary<string, string> mPasswords = new ConcurrentDictionary<string, string>();
        private readonly List<GatewaySession> mSessions = new List<GatewaySession>();
        internal readonly IncidentMessages Incidents;
        internal readonly FileMessages Files;
        private int mKeepAliveRequests;

        /// <summary>
        /// The users whose clients sent Disconnect, in order.
        /// </summary>
        public readonly ConcurrentQueue<string> Disconnects = new ConcurrentQueue<string>();

        /// <summary>
        /// Every message the clients sent, in order.
        /// </summary>
        public readonly ConcurrentQueue<XElement> Received = new ConcurrentQueue<XElement>();

        public Gateway(InteropServer server, IPAddress address, int port)
        {
            Server = server;
            Incidents = new IncidentMessages(this);
            Files = new FileMessages(this);
            mListener = new TcpListener(address, port);
            mListener.Start();
            new Thread(Accept) { IsBackground = true, Name = "Gateway" + Port }.Start();
        }

        public int Port => ((IPEndPoint)mListener.LocalEndpoint).Port;

        /// <summary>
        /// How many KeepAliveRequest messages the clients have sent.
        /// </summary>
        public int KeepAliveRequests => mKeepAliveRequests;

        /// <summary>
        /// The names of the users whose sessions are registered now.
        /// </summary>
        public List<string> SignedIn
        {
            get { lock (mSessions) return mSessions.Where(s => s.User != null).Select(s => s.User.Name).ToList(); }
        }

        /// <summary>
        /// A fresh gateway password for the user's next ChallengeResponse, and for its FTP sign-in.
        /// </summary>
        public string IssuePassword(string user)
        {
            string password = mPasswords[user] = Guid.NewGuid().ToString("N");
            Server.Ftp.SetPassword(user, password);
            return password;
        }

        internal bool CheckResponse(string user, string nonce, string response)
        {
            string password;
            if (user == null || !mPasswords.TryGetValue(user, out password)) return false;
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(user + ":" + nonce + ":" + password));
            return Convert.ToBase64String(hash) == response;
        }

        internal void CountKeepAlive()
        {
            Interlocked.Increment(ref mKeepAliveRequests);
        }

        /// <summary>
        /// The registered session of an endpoint, or null.
        /// </summary>
        internal GatewaySession SessionOf(string endpointId)
        {
            lock (mSessions) return mSessions.FirstOrDefault(s => s.User != null && s.User.EndpointId == endpointId);
        }

        /// <summary>
        /// Sends a message to every registered session but one.
        /// </summary>
        internal void Broadcast(XElement message, GatewaySession except)
        {
            GatewaySession[] sessions;
            lock (mSessions) sessions = mSessions.ToArray();
            foreach (GatewaySession session in sessions)
            {
                if (session != except && session.User != null) session.Send(message);
            }
        }

        internal void Remove(GatewaySession session)
        {
            lock (mSessions) mSessions.Remove(session);
        }

        /// <summary>
        /// Tells every session of an incident that is defined or back online.
        /// </summary>
        internal void Announce(IncidentData incident)
        {
            Broadcast(GatewaySession.DefineIncidentNet(incident, Server.Data), null);
            foreach (XElement member in IncidentMessages.Members(incident, Server.Data)) Broadcast(member, null);
        }

        /// <summary>
        /// Tells every session that an incident is gone or offline.
        /// </summary>
        internal void Withdraw(IncidentData incident)
        {
            Broadcast(new XElement("RemoveIncidentNet", new XElement("IncidentNetId", incident.Id)), null);
        }

        /// <summary>
        /// Closes every client socket without a goodbye, as a failing network would; with reset,
        /// the client sees the connection reset rather than closed.
        /// </summary>
        public void DropConnections(bool reset = false)
        {
            GatewaySession[] sessions;
            lock (mSessions) sessions = mSessions.ToArray();
            foreach (GatewaySession session in sessions) session.Close(reset);
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var session = new GatewaySession(this, mListener.AcceptTcpClient());
                    lock (mSessions) mSessions.Add(session);
                    new Thread(session.Run) { IsBackground = true, Name = "GatewaySession" }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            mListener.Stop();
            DropConnections();
        }
    }

    /// <summary>
    /// One client's connection to the gateway.
    /// </summary>
    public class GatewaySession
    {
        private const string MESSAGE_START = "<Message>";
        private const string MESSAGE_END = "</Message>";

        private readonly Gateway mGateway;
        private readonly TcpClient mClient;
        private readonly StreamWriter mOut;
        private string mUserName;
        private string mCapabilities;
        private string mNonce;

        /// <summary>
        /// Set once the ChallengeResponse is right.
        /// </summary>
        public UserData User { get; private set; }

        internal GatewaySession(Gateway gateway, TcpClient client)
        {
            mGateway = gateway;
            mClient = client;
            mOut = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
        }

        private ServerData Data => mGateway.Server.Data;

        internal void Run()
        {
            try
            {
                var reader = new StreamReader(mClient.GetStream(), Encoding.UTF8);
                var text = new StringBuilder();
                int c;
                while ((c = reader.Read()) != -1)
                {
                    text.Append((char)c);
                    if (text.Length >= MESSAGE_END.Length && text.ToString(text.Length - MESSAGE_END.Length, MESSAGE_END.Length) == MESSAGE_END)
                    {
                        string all = text.ToString();
                        text.Length = 0;
                        XElement message = XElement.Parse(all.Substring(all.IndexOf(MESSAGE_START, StringComparison.Ordinal)));
                        foreach (XElement element in message.Elements()) Handle(element);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (System.Xml.XmlException) { }
            finally
            {
                Close();
            }
        }

        private void Handle(XElement message)
        {
            mGateway.Received.Enqueue(message);
            if (User != null)
            {
                lock (Data) Incidents.Handle(this, message);
            }
            switch (message.Name.LocalName)
            {
                case "Connect":
                    mUserName = (string)message.Element("Username");
                    mCapabilities = (string)message.Element("RequestedCapabilities");
                    mNonce = Guid.NewGuid().ToString("N");
                    Send(new XElement("Challenge", new XElement("Nonce", mNonce)));
                    break;
                case "ChallengeResponse":
                    if (mGateway.CheckResponse(mUserName, mNonce, (string)message.Element("Response")))
                    {
                        lock (Data) Register(Data.User(mUserName), mCapabilities);
                    }
                    else
                    {
                        Send(new XElement("Disconnect", new XElement("Cause", "Authentication failed")));
                        Close();
                    }
                    break;
                case "KeepAliveRequest":
                    mGateway.CountKeepAlive();
                    Send(new XElement("KeepAliveResponse"));
                    break;
                case "Disconnect":
                    mGateway.Disconnects.Enqueue(mUserName);
                    Close();
                    break;
            }
        }

        private void Register(UserData user, string capabilities)
        {
            // One session a user: signing in elsewhere ends the older one.
            GatewaySession older = mGateway.SessionOf(user.EndpointId);
            if (older != null)
            {
                older.Send(new XElement("Disconnect", new XElement("Cause", "User connected from elsewhere")));
                older.Close();
            }
            EndpointData own = Data.Endpoint(user.EndpointId);
            own.Status = "UP";
            Send(new XElement("RegisteredExtApp",
                new XElement("Id", own.Id),
                new XElement("Type", own.Type),
                new XElement("Agency", own.Agency),
                new XElement("Name", own.Name),
                new XElement("KeepAliveWait", Data.KeepAliveWait),
                new XElement("KeepAliveTimeout", Data.KeepAliveTimeout),
                new XElement("AllowedCapabilities", capabilities),
                new XElement("ApiVersion", "1.0")));
            Send(new XElement("DatabaseTransferBegin"));
            foreach (EndpointData endpoint in Data.Endpoints.ToArray()) Send(DefineEndpoint("DefineEndpoint", endpoint));
            foreach (IncidentData incident in Data.Incidents.ToArray().Where(i => i.Active))
            {
                Send(DefineIncidentNet(incident, Data));
                foreach (XElement member in IncidentMessages.Members(incident, Data)) Send(member);
            }
            Send(new XElement("DatabaseTransferComplete"));
            // Where the session's files go: its folder on the FTP server.
            Send(new XElement("CreateGlobalConduit", new XElement("Name", "ftp"), new XElement("Type", "file"),
                new XElement("Flow", "ftp://" + Uri.EscapeDataString(user.Name) + "@" + mGateway.Server.Address + ":" + mGateway.Server.Ftp.Port + "/")));
            // Where the session's audio goes: a SIP address of this server for its endpoint.
            Send(new XElement("CreateGlobalConduit", new XElement("Name", "sip"), new XElement("Type", "audio"),
                new XElement("Flow", "sip:" + Uri.EscapeDataString(user.Name) + "@" + mGateway.Server.Address + ":5060;udp")));
            User = user;
            mGateway.Broadcast(DefineEndpoint("UpdateEndpoint", own), this);
        }

        internal static XElement DefineEndpoint(string kind, EndpointData endpoint)
        {
            return new XElement(kind,
                new XElement("EndpointId", endpoint.Id),
                new XElement("Type", endpoint.Type),
                new XElement("Agency", endpoint.Agency),
                new XElement("Name", endpoint.Name),
                new XElement("Status", endpoint.Status),
                new XElement("Controllable", endpoint.Controllable ? "true" : "false"));
        }

        internal IncidentMessages Incidents => mGateway.Incidents;

        internal static XElement DefineIncidentNet(IncidentData incident, ServerData data)
        {
            return new XElement("DefineIncidentNet",
                new XElement("IncidentNetId", incident.Id),
                new XElement("Agency", incident.Agency),
                new XElement("EndpointName", data.Endpoint(incident.Creator)?.Name),
                new XElement("IncidentNetName", Uri.EscapeDataString(incident.Name)),
                new XElement("Secure", incident.Secure ? "true" : "false"),
                new XElement("Talkgroup", incident.Talkgroup ? "true" : "false"));
        }

        internal void Send(XElement message)
        {
            string xml = new XElement("Message", message).ToString(SaveOptions.DisableFormatting);
            lock (mOut)
            {
                try
                {
                    mOut.Write("MLAPI/1.0\r\nContent-Length: " + Encoding.UTF8.GetByteCount(xml) + "\r\n\r\n" + xml);
                    mOut.Flush();
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// With reset, the socket closes at once with no linger (the stream's close would first
        /// shut it down in order).
        /// </summary>
        internal void Close(bool reset = false)
        {
            mGateway.Remove(this);
            if (reset)
            {
                mClient.Client.LingerState = new LingerOption(true, 0);
                mClient.Client.Close();
            }
            mClient.Close();
            UserData user = User;
            User = null;
            if (user != null)
            {
                EndpointData own = Data.Endpoint(user.EndpointId);
                own.Status = "DOWN";
                mGateway.Broadcast(DefineEndpoint("UpdateEndpoint", own), this);
            }
        }
    }
}
