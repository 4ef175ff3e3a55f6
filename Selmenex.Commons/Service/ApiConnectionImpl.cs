/*
 * Joins an API socket to the listeners of this connection. connect subscribes to the socket's
 * message handler as an observer and starts the socket's read loop on a new thread. OnNext wraps
 * each observed message and hands it to the queue manager, which notifies the registered
 * listeners. Outgoing messages go through one lazily created executor, which strips XML headers
 * and writes to whatever socket is current when each message runs. disconnect stops the socket and
 * runner first, then shuts down the queue, the handler and the executor.
 */
using Selmenex.Commons.Http;
using Selmenex.Commons.Util;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System;
using System.Threading;

namespace Selmenex.Commons.Service
{
    class ApiConnectionImpl : IApiConnection, IObserver<IMessage>, IDisposable
    {
        /// <summary>
        /// Created with the instance; holds the listeners that register and removeListener change
        /// and that OnNext notifies.
        /// </summary>
        private IQueueManagement mQueManagement = new QueueManager();
        private IApiSocket mApiSocket;

        public IApiSocket Socket() {
            return mApiSocket; 
        }

        Thread mRunnerThread = null;
        TimConnection mTimConnection = null;
        ITimUrl mTimUrl = null;
        IMessageHandler mHandler = null;
        ConnectionInfo mInfo = null;

        SingleThreadExecutor<string> mExecutor = null;

        /// <summary>
        /// info may be null; mTimUrl is built only when it is given.
        /// </summary>
        public ApiConnectionImpl(IMessageHandler handler, ConnectionInfo info)
        {
            mInfo = info;
            mHandler = handler;
            if (mInfo != null)
                mTimUrl = new TimUrlImpl(mInfo.TimUrl);
        }

        /// <summary>
        /// The socket must already be running, so init has to have succeeded before this call.
        /// Subscribing comes before the thread starts, so the first message read already reaches
        /// OnNext.
        /// </summary>
        public void connect(IApiSocket apiSocket)
        {
            mApiSocket = apiSocket;
            if (mApiSocket == null || !mApiSocket.Running)
                throw new ServiceException("You must have a valid ApiSocket");

            ((IObservable<IMessage>)mApiSocket.MsgHandler).Subscribe(this);
     
            try
            {
                // A runner that is still alive means an earlier cleanup did not finish, so a
                // second reader is not started on the same connection.
                if (mRunnerThread == null || !mRunnerThread.IsAlive)
                {
                    // Ticks are 100-nanosecond units, so dividing by 10000 puts milliseconds in
                    // the thread name.
                    mRunnerThread = new Thread(mApiSocket.run)
                    {
                        Name = "ClientSocketThread" + DateTime.Now.Ticks / 10000
                    };
                    mRunnerThread.Start();
                }
                else
                {
                    throw new ServiceException("Runner thread has not been cleaned up while trying to connect again!");
                }
            }
            catch (Exception e)
            {
                // The exception thrown above for a live runner is caught here too and arrives
                // wrapped in this one.
                throw new ServiceException("Unable to establish a connection ", e);
            }
        }

        /// <summary>
        /// The socket is stopped before the join so that its blocked read can end within the 300 ms
        /// wait.
        /// </summary>
        public void cleanupRunningThread() {
            if (mApiSocket != null)
            {
                mApiSocket.stop();
                mApiSocket = null;
            }
            try
            {
                if (mRunnerThread != null) {
                    // A reconnect runs on the socket's own thread once its stream closed; that
                    // thread ends by itself when this returns, so it is not aborted. Another runner
                    // ends as the stopped socket's read returns; only one that does not is aborted.
                    if (mRunnerThread != Thread.CurrentThread && !mRunnerThread.Join(300))
                        mRunnerThread.Abort();
                    // Clearing the field lets the next connect start a new runner.
                    mRunnerThread = null;
                }
            }
            catch (Exception) {}

            try
            {
                Thread.Sleep(300);
            }
            catch (ThreadAbortException) { }
        }

        public void disconnect(string reason)
        {
            cleanupRunningThread();
            if (mQueManagement != null)
                mQueManagement.shutdown(reason);
            if (mHandler != null)
                mHandler.stop();
            if(mExecutor != null)
                mExecutor.Stop();
            // mRunnerThread is null here unless cleanup's try threw before clearing it; only then
            // is a leftover runner aborted.
            checkStopThread(mRunnerThread);
        }

        public void sendMessage(String message)
        {
            // Created on the first send and reused; its one thread keeps messages in the order
            // they were submitted.
            if (mExecutor == null) {
                mExecutor = new SingleThreadExecutor<string>((msg) =>
                {
                    // mApiSocket is read when each message runs, not when it is queued, so
                    // messages still queued after cleanup are dropped; it is read once, as cleanup
                    // may clear it meanwhile.
                    IApiSocket socket = mApiSocket;
                    if (socket != null) {
                        msg = stripExtraXml(msg);
                        socket.sendMessage(msg);
                    }
                });
            }

            // The executor is started on demand, with a short pause before the first submit.
            if (!mExecutor.Ready) {
                mExecutor.Start();
                Thread.Sleep(100);
            }

            mExecutor.Submit(message);
        }

        public void register(IXmlMessageEventListener listener)
        {
            mQueManagement.register(listener);
        }

        public bool removeListener(IXmlMessageEventListener listener)
        {
            return mQueManagement.removeListener(listener);
        }

        /// <summary>
        /// Each call builds a new JSON client and replaces the stored connection.
        /// </summary>
        public TimConnection getTimConnection() {
            try
            {
                IHttpJson timClient = new TimClientImpl(mTimUrl, mInfo.Timeout);
                mTimConnection = new ClientJsonImpl(timClient);

                return mTimConnection;
            }
            catch (Exception e) {
                throw new ServiceException(e);
            }
        }

        //IObserver
        public void OnNext(IMessage value)
        {
            mQueManagement.notifyListeners(new XmlEventMessage(value));
        }

        /// <summary>
        /// Errors and completion from the observed handler are ignored.
        /// </summary>
        public void OnError(Exception error) {}

        public void OnCompleted() {}
        //IObserver

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the executor is released here; disconnect stops the socket.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(mExecutor != null)
                    mExecutor.Dispose();
            }
        }

        void checkStopThread(Thread thread) {
            try
            {
                if(thread != null && thread.IsAlive)
                    thread.Abort();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes each "&lt;?...?&gt;" header and any whitespace after it. Example: "&lt;?xml
        /// version=\"1.0\"?&gt;\n&lt;Message/&gt;" loses the range from 0 through "?&gt;", and
        /// TrimStart leaves "&lt;Message/&gt;". The loop stops when a "&lt;?" has no "?&gt;".
        /// </summary>
        string stripExtraXml(String buffer) {
            int idxXmlHeader = -1;
            while ((idxXmlHeader = buffer.IndexOf("<?")) > -1)
            {
                int idxXmlHeaderEnd = buffer.IndexOf("?>");
                if (idxXmlHeaderEnd == -1)
                    break;
                buffer = buffer.Remove(idxXmlHeader, (idxXmlHeaderEnd + 2) - idxXmlHeader);
                buffer = buffer.TrimStart();
            }
            return buffer;
        }
    }
}
