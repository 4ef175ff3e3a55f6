/*
 * A TCP client for the XML gateway. init connects with a timeout, wraps the socket in a writer and
 * a reader, and sets Running. run is the read loop: it gathers characters until a message ends
 * with "</Message>" and passes each message to MsgHandler. stop clears Running and closes the
 * streams and the socket, which ends the loop. Failures go to ErrorListener unless the session is
 * stopping or stopped.
 */
using Selmenex.Util;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using Selmenex.Commons.Session;

namespace Selmenex.Commons.Service
{
    public class ApiSocketImpl : IApiSocket, IRunnable, IDisposable
    {
        public ConnectionInfo Info { get; set; }
        public IMessageHandler MsgHandler { get; set; }
        public bool Running { get; private set; }
        /// <summary>
        /// Reading this property writes a newline to the peer. It is true only while running with
        /// an open writer.
        /// </summary>
        public bool Writable
        {
            get
            {
                return sendMessage("\n"); //else InputStream will not close!!!
            }
        }

        /// <summary>
        /// These stay null until init connects, and stop sets them back to null.
        /// </summary>
        private Socket mSocket = null;
        private TextWriter mOut = null;
        private TextReader mIn = null;

        private IInternalSession mSession;

        /// <summary>
        /// The cast throws InvalidCastException if the session does not also implement
        /// IInternalSession.
        /// </summary>
        public ApiSocketImpl(IEPSession session) {
            mSession = (IInternalSession) session;
        }

        public IPAddress LocalAddress
        {
            get
            {
                if (mSocket?.LocalEndPoint != null)
                    return ((IPEndPoint)mSocket.LocalEndPoint).Address;
                return null;
            }
        }

        public IApiErrorListener ErrorListener { private get; set; }

        /// <summary>
        /// Each pass first probes the link, then reads one character at a time until the buffer
        /// ends with "&lt;/Message&gt;". Example: "&lt;Message&gt;&lt;Ping/&gt;&lt;/Message&gt;"
        /// stops after its last '&gt;' and hands all 26 characters to the handler, so every message
        /// is whole.
        /// </summary>
        public void run()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                while (Running)
                {
                    if (!Writable)
                        break;

                    int ch = -1;
                    while ((ch = mIn.Read()) != -1)
                    {
                        char c = (char)ch;
                        sb.Append(c);
                        if (sb.ToString().EndsWith("</Message>"))
                            break;
                    }

                    // Read returned -1, so the peer closed the stream; this is reported and the
                    // loop ends.
                    if (ch == -1)
                    {
                        setErrorListenerMessage("Stream to peer has been closed", null, 6);
                        break;
                    }

                    // A Disconnect message is reported to the error listener and is still passed
                    // to the handler.
                    if(sb.Length > 0 && sb.ToString().Contains("<Message><Disconnect>"))
                        setErrorListenerMessage(sb.ToString(), null, 5);
                    if (sb.Length > 0)
                        MsgHandler.onMessage(sb.ToString());
                    // The buffer is emptied so the next message starts fresh.
                    sb.Length = 0;
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported only while Running is still true, so failures caused by
                // stop stay silent.
                checkTraceReportError(e);
            }
        }

        public bool sendMessage(String message)
        {
            bool retVal = false;
            // Returns false without writing when stopped; WriteLine appends a line terminator.
            // The read loop's liveness check and the send queue write from two threads; a lock
            // keeps one message whole.
            lock (this)
            {
                if (Running && mOut != null)
                {
                    mOut.WriteLine(message);
                    mOut.Flush();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// IPAddress.Parse needs a literal address and throws on a host name. Info.Timeout is used
        /// in milliseconds both as the send timeout and as the connect wait.
        /// </summary>
        public void init(IClientSocketFactory sockFactory)
        {
            var mLog = LogFactory.Create("ApiSocketImpl", LogFactory.CreateType);
            try
            {
                IPAddress ipAddress = IPAddress.Parse(Info.XmlGatewayIp);
                var remoteEndPoint = new IPEndPoint(ipAddress, Info.XmlGatewayPort);
                mSocket = sockFactory.createSocket(ipAddress.AddressFamily);
                mSocket.SendTimeout = Info.Timeout;
                mSocket.ExclusiveAddressUse = false;

                var result = mSocket.BeginConnect(remoteEndPoint, null, null);

                // give BeginConnect a split second to kick in
                // otherwise it will just return false immediately
                // on 64-bit - maybe other platforms too
                System.Threading.Thread.Sleep(50);

                // Success needs both the wait to be signalled in time and the socket to report
                // Connected.
                bool success = result.AsyncWaitHandle.WaitOne(Info.Timeout, true);
                if (success && mSocket.Connected)
                {
                    // Reading and writing use separate NetworkStreams on the same socket.
                    mOut = new StreamWriter(new NetworkStream(mSocket, FileAccess.Write));
                    mIn = new StreamReader(new NetworkStream(mSocket, FileAccess.Read));
                    Running = true;
                }
                else
                {
                    mLog.Write(LogLevel.Fatal, $"Couldn't connect socket: address = {ipAddress}, timed out = {!success} in {Info.Timeout}ms, mSocket.Connected = {mSocket.Connected}.", null);
                    Running = false;
                    mSocket.Close();
                }
            }
            catch (Exception e)
            {
                // Setup exceptions are logged, reported, and rethrown wrapped, with Running left
                // false.
                mLog.Write(LogLevel.Fatal, "Can't initialize socket", e);
                var ex = new ServiceException("Client Socket was unable to be established!", e);
                setErrorListenerMessage("Client Socket was unable to be established!", ex, 1);

                Running = false;
                throw ex;
            }

            // This is reached after the timeout branch, which closed the socket without throwing.
            if (!Running)
            {
                var ex = new ServiceException("Client was unable to connect to the socket!");
                setErrorListenerMessage("Client was unable to connect to the socket!", ex, 1);
                throw ex;
            }
        }

        /// <summary>
        /// Running is cleared first so that sendMessage and the read loop see the stop. Fields are
        /// nulled, so a repeated stop does nothing.
        /// </summary>
        public void stop()
        {
            Running = false;
            if (mOut != null)
            {
                mOut.Close();
                mOut = null;
            }
            if (mIn != null)
            {
                mIn.Close();
                mIn = null;
            }
            if (mSocket != null)
            {
                mSocket.Close();
                mSocket = null;
            }
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }


        #region Protected Methods
        /// <summary>
        /// The exception text is matched: a connection reset is reported as
        /// CONNECTION_RESET_BY_PEER and anything else as SOCKET_STREAM_FAILURE.
        /// </summary>
        protected void checkTraceReportError(Exception e)
        {
            var ex = new ServiceException(e);
            var stackTrace = e.ToString();
            if (Running && stackTrace != null)
            {
                if (stackTrace.Contains("recvfrom failed: ECONNRESET") || stackTrace.Contains("Connection reset by peer"))
                    setErrorListenerMessage("Peer reset the connection", ex, CApiErrorListener.CONNECTION_RESET_BY_PEER);
                else
                    setErrorListenerMessage("General Error occured", new ServiceException(e), CApiErrorListener.SOCKET_STREAM_FAILURE);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                stop();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Errors raised while the session shuts down are not passed on.
        /// </summary>
        private void setErrorListenerMessage(string message, ServiceException exception, int type)
        {
            if (ErrorListener != null && mSession.SessionStatus != SessionStatus.STOPPING && mSession.SessionStatus != SessionStatus.STOPPED)
                ErrorListener.OnError(type, message, exception);
        }
        #endregion
    }
}
