using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Ftp;
using Selmenex.Commons.Http;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Session.Listeners;
using Selmenex.Commons.Util;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Util;
using System;
using System.Collections.Generic;
using System.Net;

namespace Selmenex.Commons.Session
{
    /// <summary>
    /// Owns one client connection. Startup order is constructor, then init(), then the handshake
    /// and registerInitialListeners() from the RegisteredExtApp listener. Shutdown always ends in
    /// cleanup(), which nulls the connection parts and sets STOPPED.
    /// </summary>
    internal class EPSWSession : IInternalSession
	{
        // ================================================================
        // LOG
        // ================================================================
        #region LOG

        internal static Log LOG = null;

        #endregion

        private bool mListenersAdded;
        private Role Role;
        private SessionStatus connectStatus;

        public ConnectionInfo Connection { get; private set; }
        public IEndpointSessionData SessionData { get; set; }

        public SessionStatus SessionStatus
        {
            get
            {
                return this.connectStatus;
            }
            set
            {
                SessionStatus oldType = this.connectStatus;
                this.connectStatus = value;
                // Listeners are told only about real transitions; setting the same status twice
                // raises no OnStatusChange.
                if (this.connectStatus != oldType)
                {
                    this.mSessionListener?.OnStatusChange(this.connectStatus);
                }
            }
        }

        public ITalkgroupManager TalkgroupManager { get; private set; }

        public System.Net.IPAddress LocalAddress { get; private set; }
		
		public IIncidentManager IncidentManager
		{
			get
			{
				// Each access builds a new manager, and only while CONNECTED, so holding a manager
				// across a reconnect skips this check.
				if (SessionStatus.CONNECTED == this.SessionStatus)
				{
					return new IncidentManagerImpl(this);
				}
				else
				{
					throw new ServiceException("The Session is not currently in a State to allow for incident management, check ApiErrorListener for more information!");
				}
			}
		}

		public IEndpointManager EndpointManager
		{
			get
			{
				if (SessionStatus.CONNECTED == this.SessionStatus)
				{
					return new EndpointManagerImpl(this);
				}
				else
				{
					throw new ServiceException("The Session is not currently in a State to allow for Endpoint management, check ApiErrorListener for more information!");
				}
			}
		}

		/// <summary>
		/// Falls back to an empty list, so a missing Connection or Role reads as "no capabilities"
		/// rather than throwing.
		/// </summary>
		public List<Role> CapableRoles => Connection?.Role?.getRoles() ?? new List<Role>();

		public void registerListener(IXmlMessageEventListener listener)
        {
            ApiConnection.register(listener);
        }

        public void removeListener(IXmlMessageEventListener listener)
        {
            ApiConnection.removeListener(listener);
        }

        public void sendMessage(IEpswMarshallable message)
        {
            //only send the message if we are connect, or sending our disconnect
            if (ApiConnection != null && Marshaller != null && SessionStatus == SessionStatus.CONNECTED)
            {
                ApiConnection.sendMessage(Marshaller.marshall(message));
            }
            else
            {
                throw new ServiceException("Unable to send message please check session, session status: " + this.SessionStatus);
            }
        }

        /// <summary>
        /// *Synchronous*
        /// 
        /// Release all resources associated with this EPSWSession. The EPSWSession becomes an invalid instance that can not
        /// be used anymore.
        ///
        /// This method WILL block until all resources are released or a timeout occurs. Therefore it should not be called
        /// on the callback threads.
        /// </summary>
        /// <exception cref="ServiceException"> thrown if there is an error disconnecting </exception>
        public void shutdown()
        {
            // Set STOPPING before sending, so sendMessage rejects new traffic while the disconnect
            // and unshare messages go out.
            this.SessionStatus = SessionStatus.STOPPING;
            sendShutdownMessages();
            cleanup("client api shutdown() invoked.");
        }

        internal static int LOGIN_WAIT_TIME_SECONDS = 90;
        /// <summary>
        /// Static, so cookies are shared by every session in the process.
        /// </summary>
        public static CookieContainer CookieJar { get; } = new CookieContainer();

        private Listeners.EndpointMessageListener mEndpointMessageListener = null;
        private Listeners.IncidentMessageListener mIncidentMessageListener = null;
        private Listeners.SessionMessageListener mSessionMessageListener = null;
        private Listeners.InvitationMessageListener mInvitationMessageListener = null;
        private Listeners.DefineIncidentMessageListener mDefineIncidentListener = null;
        private KeepAliveListener mKeepAliveListener = null;

        internal List<IXmlMessageEventListener> InitialClientMessageListeners { private get; set; }
        private ISessionListener mSessionListener = null;
        public IApiConnection ApiConnection { get; set; }
        public IApiErrorListener ErrorController { get; private set; }
        public FtpClientManager FtpManager { get; private set; }
        public IDatabase Database { get; private set; }
        private IMessageHandler MessageHandler;
        public IHandshake Handshake { get; set; }
        public IEpswMarshaller Marshaller { get; } = new MessageMarshaller();

        /// <summary>
        /// <para>
        /// Constructs an Epsw session between a
        /// developer's application and the appropriate
        /// EPSW.
        /// <para>
        /// Listeners are automatically registered for the following messages (by default):
        /// <para>
        /// <para>
        ///  Challenge Response:
        /// <para>
        ///  * Authentication - On Authentication occurs automatically based off the props file setting
        /// </para>
        ///  Initial Registration Responses (if the login was successful the rest of these messages should pass):
        /// * RegisteredExtApp - The register message automatically occurs once authentication is sent
        /// </para>
        ///
        /// </para>
        /// * Database Transfer Message - Occurs automatically once the RegisteredExtApp message is received, this message will allert the client when the In-Memory database has been completly filled with all the Endpoint data
        /// </para>
        ///  Incident Message Listeners:
        /// * Generate IncidentMessage - Occurs only when a user generates a incident
        /// * Invite From Incident - Occurs only when a user invites the developer to a incident
        /// * Insert Incident File - Occurs Only when a user places a file on an incident the developer is part of
        /// <para>
        ///  Session Message Listeners: (This listener is only registered if the following properties are part of the ISessionListener
        ///  OnOnShare, OnSessionuShare
        /// * Open Incident File (UnDelivered Content)
        /// * Invite From Client
        /// </para>
        /// </para>
        ///
        /// No messages are automatically registered for the following:
        /// * Disconnect Message, this is because the Session's disconnect method will be invoked and the developer does not need need to know when this message is sent, it is already baked into
        /// the disconnect method, if an outside App has caused the disconnect the Disonnect Message will be automatically sent, overriding or invoking that message would cause
        /// no change or possible connection issues
        ///
        /// Users are allowed to register message listeners after the construction of this session, the listeners mentioned above are listeners that are necessary for a
        /// properly functioning communication with the Selmenex EPSW Framework. Register Message Listeners
        ///</para>
        /// </summary>
        /// <param name="info">Stores connection info. Socket should not be connected.</param>
        /// <param name="role">The Role of the Client, should never be NULL</param>
        /// <param name="clientApiErrorListener">The Api's Error Listener allows developers to receive messages that might block up</param>
        /// <param name="callback">WPF Window or just the callback implementation used by developer</param>
        /// <param name="ftpClient">The FTP client used for incident files</param>
        internal EPSWSession(ConnectionInfo info, Role role, IApiErrorListener clientApiErrorListener, ISessionListener callback, IFtpClient ftpClient)
        {
            if (info == null)
            {
                // Nothing else can be built without ConnectionInfo; ErrorController reads its
                // ConnectionServerUrl in its constructor.
                throw new ServiceRuntimeException("Received null Connection Info! Can't continue");
            }

            // grab passed in arguments
            Connection = info;
            Role = role;
            mSessionListener = callback;
            // The ErrorController is created before LOG is set up below, so a failure here cannot
            // be logged through LOG.
            ErrorController = new ErrorController(this, clientApiErrorListener);
            FtpManager = new FtpClientManager(this, ftpClient);
            // Goes through the property setter, so the callback already receives CONNECTING during
            // construction.
            this.SessionStatus = SessionStatus.CONNECTING;

            #region LOG
            if (LOG == null)
            {
                LOG = LogFactory.Create("EPSWSession", LogFactory.CreateType);
            }
            #endregion
        }

        internal IEPSession init()
        {
            try
            {
                // connection components, in this order (each component refers to prior components)
                TalkgroupManager = new TalkgroupManagerImpl(this);
                // The database is keyed by the endpoint URI, so sessions to the same URI may share
                // it.
                Database = DatabaseFactoryImpl.getDatabase(Connection.EndpointURI);
                MessageHandler = new MessageHandlerImplBuilder()
                {
                    Listener = ErrorController,
                    Session = this
                }.createMessageHandlerImpl();
                MessageHandler.init();
                // The handler must be running before the connection is built over it and the
                // socket starts delivering messages.
                MessageHandler.start();
                ApiConnection = new ApiConnectionBuilder()
                {
                    MessageHandler = MessageHandler,
                    ConnectionInfo = Connection
                }.createApiConnectionImpl();

                // Registered before the socket opens, so a disconnect that arrives during the
                // handshake is still handled.
                registerListener(new DisconnectListener(this));

                // open and register the socket
                establishSocketConnection();

                // If we are a team lead, init incidents
                if (CapableRoles.Contains(Role.TEAM))
                {
                    ((TalkgroupManagerImpl)TalkgroupManager).init();
                }
            }
            catch (ServiceException e)
            {
                LOG?.Error("Failed to initialize EPSW session:", e);
                // Tears down whatever was built so far and notifies the listener, then rethrows so
                // the caller also sees the failure.
                internalShutdown(DisconnectReason.INVALID_SESSION, e.ToString());
                throw;
            }

            return this;
        }

        /// <summary>
        /// <para>Establishes the <see cref="ApiSocket"/> with the <see cref="ErrorController"/> and <see cref="ConnectionInfo.EndpointURI"/> host and port.</para>
        /// <para>Also checks the handshake for the socket.</para>
        /// </summary>
        /// <exception cref="ServiceException">If the socket could not be successfully opened and verified, or the handshake with the EPSW fails.</exception>
        private void establishSocketConnection()
        {
            this.SessionStatus = SessionStatus.CONNECTING;
            // Stops any receive thread left by an earlier socket, which matters when reconnect()
            // calls this again.
            ApiConnection.cleanupRunningThread();
            IApiSocket socket = new ApiSocketImpl(this)
            {
                ErrorListener = ErrorController,
                MsgHandler = MessageHandler,
                Info = Connection
            };

            ((ApiSocketImpl)socket).init(new ClientSocketFactory());
            this.LocalAddress = socket.LocalAddress;
            ApiConnection.connect(socket);

            // do not build internal state until you know the socket is open
            Handshake.handshake(this);
            // Only reached if the handshake returns without throwing; a failed handshake leaves
            // the status at CONNECTING.
            this.SessionStatus = SessionStatus.CONNECTED;
        }

        private void cleanup(string reason)
        {
            // Cleared first, so errors raised during teardown are not fed back into the reconnect
            // logic.
            this.ErrorController = null;

            ApiConnection?.disconnect(reason);
            MessageHandler?.stop();
            // shutdown other things
            ((TalkgroupManagerImpl)TalkgroupManager)?.shutdown();
            FtpManager?.shutdown();

            // release resources and references
            ApiConnection = null;
            MessageHandler = null;
            Database = null;
            TalkgroupManager = null;

            // Terminal state; sendMessage and the managers refuse work from here on.
            this.SessionStatus = SessionStatus.STOPPED;
        }

        private void sendShutdownMessages()
        {
            Disconnect msg = new Disconnect();
            msg.Cause = "User requested disconnect.";

            try
            {
                if (null != ApiConnection && null != Marshaller)
                {
                    if(CapableRoles.Contains(Role.TEAM))
                    {
                        TalkgroupManager.takeAllAdhocOffline(null);
                    }

                    // Database is not null-checked; if cleanup has already run, this throws and
                    // the empty catch below skips the Disconnect send.
                    List<IncidentFile> filesToDelete = Database.getIncidentDatabaseWorker().getAllIncidentFiles();
                    if (filesToDelete != null)
                    {
                        //Need to delete the files A.) if they are deliver now, B.)if the are shared from me 
                        //      items to delete
                        //          * shared from me - handle it on the server
                        //          * deliver now - handle it on the server
                        foreach (IncidentFile file in filesToDelete)
                        {
                            // Only files this endpoint shared are unshared; files received from
                            // others are left to their owners.
                            if (file.SourceEndpointId == SessionData.EndpointId)
                            {
                                ApiConnection.sendMessage(Marshaller.marshall(new FileUnshareRequest.Builder(this, file).build()));
                            }
                        }
                    }

                    ApiConnection.sendMessage(Marshaller.marshall(msg));
                }
            }
            catch (Exception)
            {
            }

            try
            {
                IRestURL logoutUrl = Connection.ConnectionServerUrl;
                if (logoutUrl != null)
                {
                    var conn = logoutUrl.getLogoutConnection();
                    conn.RequestMethod = "GET";
                    conn.Accept = "application/json";
                    // Five-second cap, so the blocking shutdown() cannot hang on an unreachable
                    // server.
                    conn.RequestResponseTimeout = 5 * 1000;
                    conn.AddHeader("X-SelmenexEdge-UserAgent", "commonsclient");
                    conn.SendRequest();
                }
            }
            catch (Exception)
            {
            }
        }
								  		
        /// <summary>
        /// </br>
        /// *Asynchronous*
        /// </br>
        /// This method sends a messages Disconnect to the server, and releases all resources associated with this EPSWSession
        /// automatically. The EPSWSession becomes an invalid instance that can not be used anymore.
        ///
        /// This method WILL NOT BLOCK. Therefore it should not be called
        /// on the callback threads. The ISessionListener.OnDisconnect and IApiErrorListener.OnError methods
        /// will receive callbacks.
        /// </br>
        /// Client should call back immediately after receiving a call to
        /// safely close the disconnect operation and close the client.
        /// Client will be given a chance to close this method with a call to shutdown()
        /// </summary>
        /// <param name="reason"> DisconnectReason to be sent to the app</param>
        /// <param name="suggestedMessage"> suggested cause for disconnect.
        /// In some cases, this will be the reason passed in a UserDisconnect message by some other client that caused
        /// the disconnect, such as an administrator removing a user. In other cases it will be an error message.
        /// This message is suggested, and the app can choose to display its own message or to read this suggested one.</param>
        public void internalShutdown(DisconnectReason reason, string suggestedMessage)
        {
            try
            {
                // mSessionListener may be null (the constructor does not check it); the
                // NullReferenceException is caught here and reported as code 3.
                mSessionListener.OnDisconnect(reason, suggestedMessage);
            }
            catch (Exception e)
            {
                string message = "Critical error in SessionListener onDisconnect - skipping on disconnect";
                if (ErrorController != null)
                {
                    ErrorController.OnError(CApiErrorListener.UNKNOWN, message, new ServiceException(message, e));
                }
            }

            // Skips the goodbye messages if shutdown is already in progress or the link is gone,
            // which avoids sending twice when shutdown() and an error overlap.
            if (SessionStatus != SessionStatus.DISCONNECTED && SessionStatus != SessionStatus.STOPPING && SessionStatus != SessionStatus.STOPPED)
            {
                this.SessionStatus = SessionStatus.STOPPING;
                sendShutdownMessages();
            }

            cleanup("Check ApiErrorListener, the system needs to shutdown!");
        }

        public void disconnectShutdown(string reason)
        {
            // Used when the server already dropped us, so no Disconnect or logout is sent; this
            // only tears down locally.
            this.SessionStatus = SessionStatus.STOPPING;
            cleanup(reason);
        }

        public void addEndpointCallback(IEndpointListener callback)
        {
            // One shared listener serves all endpoint callbacks; it is created and registered on
            // first use.
            if (null == this.mEndpointMessageListener)
            {
                this.mEndpointMessageListener = new EndpointMessageListener(this);
                this.registerListener(this.mEndpointMessageListener);
            }
            mEndpointMessageListener.addCallback(callback);
        }

        public void removeEndpointCallback(IEndpointListener callback)
        {
            if (null != this.mEndpointMessageListener)
            {
                this.mEndpointMessageListener.removeCallback(callback);
            }
        }

        /// <summary>
        /// Registers the initial default listeners, this acts as the start to all windows that are created,
        /// 
        /// </summary>
        public void registerInitialListeners()
        {
            // Registers intial ApiListeners (ones that need to be started immediatly)
            if (!mListenersAdded)
            {
                // Register initial client listeners
                if (InitialClientMessageListeners != null && InitialClientMessageListeners.Count > 0)
                {
                    foreach (IXmlMessageEventListener listener in InitialClientMessageListeners)
                    {
                        ApiConnection.register(listener);
                    }
                }

                if (mSessionListener != null)
                {
                    // The session message listener exists only when a session callback was given.
                    this.mSessionMessageListener = new SessionMessageListener(this, mSessionListener, FtpManager.getFtpClient());
                    this.registerListener(this.mSessionMessageListener);
                }
                
                this.mInvitationMessageListener = new InvitationMessageListener(this);
                this.registerListener(this.mInvitationMessageListener);

				this.mDefineIncidentListener = new DefineIncidentMessageListener(this);
				this.registerListener(this.mDefineIncidentListener);

				// After the listeners are added do not add these 
				mListenersAdded = true;
            }

            // Outside the guard, so every handshake, including after a reconnect, registers a
            // new KeepAliveListener in place of the one before.
            if (mKeepAliveListener != null)
            {
                mKeepAliveListener.stop();
                removeListener(mKeepAliveListener);
            }
            mKeepAliveListener = new KeepAliveListener(this);
            registerListener(mKeepAliveListener);
        }

        /// <summary>
        /// This method attempts to reconnect the client with the EPSW server.
        /// NOTE: this method is NOT reentrant!!
        /// </summary>
        public void reconnect()
        {
			try
			{
                // Clean up DB to make room for new connections
                Database.getIncidentDatabaseWorker().cleanUpIncidentTables();
                Database.getEndpointDatabaseWorker().cleanUpEndpointTables();
                // The clean-up drops the tables; they are made again, empty, for the new
                // connection's messages to fill.
                Database.init();

                establishSocketConnection();
            }
			catch (ServiceException e)
			{
				// failed to establish a socket despite a valid web session - something might be wrong on
				// the EPSW itself or this client doesn't have network connectivity
				string message = "Socket could not reestablish even with a valid session from connection server!";
                // ErrorController is null after cleanup, so calling reconnect on a stopped session
                // throws NullReferenceException here.
                ErrorController.OnError(CApiErrorListener.UNRECOVERABLE, message, e);
                internalShutdown(DisconnectReason.SOCKET_NOT_ESTABLISHED, message);
            }
		}



        public void removeIncidentCallback(IIncidentListener callback)
        {
            if (null != this.mIncidentMessageListener)
            {
                this.mIncidentMessageListener.removeCallback(callback);
            }
        }

        public void addIncidentCallback(IIncidentListener callback)
        {
            if (null == this.mIncidentMessageListener)
            {
                this.mIncidentMessageListener = new IncidentMessageListener(this);
                this.registerListener(this.mIncidentMessageListener);
            }
            mIncidentMessageListener.addCallback(callback);
        }

        public void networkFailure(NetworkFailureType type, string message)
        {
            // Reports with code 14 only; whether to reconnect is up to the
            // ReconnectSessionListener behind ErrorController.
            this.ErrorController.OnError(CApiErrorListener.CONNECTION_FAILURE_DETECTED, message, new ServiceException(message));
        }

        public void broadcastMessage(IMessage message)
        {
            if (ApiConnection != null)
            {
                // Injects the message into the local listener pipeline as if it had been received;
                // it is not sent to the server.
                ApiConnection.OnNext(message);
            }
        }
    }
    }
