/*
 * Signs a client in and builds its EPSW session. The remote connect authenticates with the
 * connection server at the given URL to obtain a ConnectionInfo. The local connect builds one for
 * a local connection with the Command role. Both then go through createSession, which wires in the
 * error, session and FTP listeners captured at construction and runs the session's init.
 * sendPasswordReset uses the same authentication builder only to ask the server for a password
 * reset.
 */
using Selmenex.Commons.Ftp;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using System.Collections.Generic;
using System;
using Selmenex.Util;
using Selmenex.Commons.Http;
using Selmenex.Commons.Listeners;
namespace Selmenex.Commons.Session
{
    class LoginImpl : ILogin
    {
        private Log LOG;

        private Role mClientRole;
        private IApiErrorListener mApiErrorListener;
        private List<IXmlMessageEventListener> mInitialMessageListeners;
        private ISessionListener mSessionListener;
        /// <summary>
        /// Stays null until setOptionalFtpClient or the first connect. A default FtpClientImpl is
        /// then created once and reused for later connects.
        /// </summary>
        private IFtpClient mFtpClient;

        internal LoginImpl(Role role,IApiErrorListener apiErrorListener, List<IXmlMessageEventListener> initialMessageListeners,ISessionListener sessionListener)
        {
            mClientRole = role;
            mApiErrorListener = apiErrorListener;
            mInitialMessageListeners = initialMessageListeners;
            mSessionListener = sessionListener;
            if (LOG == null)
                LOG = LogFactory.Create("LoginImpl", LogFactory.CreateType);
        }

        /// <exception cref="LoginException"></exception>
        public IEPSession connect(String username, String password, String loginServerURL)
        {
            LOG.Write(Selmenex.Util.LogLevel.Info, "Connecting to EPSW... ", null);
            if(mSessionListener != null)
            {
                // Listeners hear AUTHENTICATING before the server is contacted; the local connect
                // sends no such status.
                mSessionListener.OnStatusChange(SessionStatus.AUTHENTICATING);
            } 
            setOptionalImplsIfNeeded();
            // There is no try here, so any exception from authentication reaches the caller as
            // thrown. Only failures during session setup are wrapped, in createSession.
            ConnectionInfo info = new ConnectionServerAuthenticationBuilder
                {
                    Username = username,
                    Password = password,
                    RequestedRole = mClientRole,
                    Url = new RestUrlImpl(loginServerURL)
                }
                .createConnectionServerAuthentication().getInfo();
            return createSession(info);
        }

        public IEPSession connect()
        {
            setOptionalImplsIfNeeded();
            ConnectionInfo info = new ConnectionInfoBuilder
                {
                    JsonConfig = null,
                    LocalConnection = true
                }
                .createConnectionInfo();
            Roles roles = new Roles();
            roles.Command = true;
            // info.Role gets only Command, while the role given at construction is still passed to
            // the session separately in createSession.
            info.Role = roles;
            return createSession(info);
        }

        public void sendPasswordReset(string username, string loginServerURL)
        {
            if (Log.IsLevelEnabled(Selmenex.Util.LogLevel.Info))
                LOG.Write(Selmenex.Util.LogLevel.Info, "Sending password reset to CS", null);
            try
            {
                ConnectionServerAuthentication authentication = new ConnectionServerAuthenticationBuilder
                    {
                        Username = username,
                        Url = new RestUrlImpl(loginServerURL)
                    }
                    .createConnectionServerAuthentication();
                authentication.sendPasswordReset();
            }
            catch (LoginException le)
            {
                // Every LoginException becomes INVALID_URL, whatever its own type, and the
                // original is kept as the cause.
                throw new PasswordResetException(PasswordResetException.INVALID_URL, le.Message,le);
            }
        }

        public void setOptionalFtpClient(IFtpClient ftpClient)
        {
            // Takes effect only if called before connect, because the client is handed to the
            // session when the session is created.
            mFtpClient = ftpClient;
        }

        /// <exception cref="LoginException"></exception>
        private EPSWSession createSession(ConnectionInfo info)
        {
            try
            {
                EPSWSession lSession = new EPSWSession(info, mClientRole, mApiErrorListener, mSessionListener, mFtpClient);
                // The initial listeners and the handshake are assigned before init runs.
                lSession.InitialClientMessageListeners = mInitialMessageListeners;
                lSession.Handshake = new EpswHandshake();
                lSession.init();
                return lSession;
            }
            catch (ServiceException se)
            {
                // A ServiceException during setup becomes LOGIN_PROCESS_FAILURE (11); other
                // exceptions pass through unchanged.
                throw new LoginException(LoginException.LOGIN_PROCESS_FAILURE, "Error establishing EPSW communications", se);
            }
        }

        private void setOptionalImplsIfNeeded()
        {
            if (mFtpClient == null)
                mFtpClient = new FtpClientImpl();
        }
    }
}
