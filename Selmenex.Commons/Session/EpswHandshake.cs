/*
 * Runs a login handshake: it sends a Connect message over the session's API connection, then
 * blocks until an outcome arrives or the login wait time passes. Three listeners get the session
 * and this object and can report through Publish, which puts COMPLETED or ERROR on a blocking
 * queue. The waiting thread takes the first state, closes the queue so later reports are dropped,
 * and turns ERROR or NONE into a ServiceException. Dispose closes the queue to end a wait that is
 * still blocked.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Selmenex.Commons.Service;
using Selmenex.Commons.Util;

namespace Selmenex.Commons.Session {
    class EpswHandshake : IHandshake, IDisposable {
        /// <summary>
        /// Unbounded hand-off from listener threads to the thread blocked in handshake; only the
        /// first state taken decides the outcome.
        /// </summary>
        private readonly BlockingCollection<HandshakeState> mQueue =
                new BlockingCollection<HandshakeState>();
        private HandshakeChallengeListener mChallengeListener;
        private HandshakeRegisteredExtAppListener mRegisterExtListener;
        private HandshakeDatabaseTransferCompleteListener mDatabaseListener;
        
        public void handshake(IEPSession publicSession) {
            // A null session does nothing: no message is sent and no exception is thrown.
            if (publicSession != null) {
                IInternalSession session = (IInternalSession) publicSession;
                var connectMsg = new Xml.Message.Connect();
                connectMsg.CallSign = session.Connection.UserName;
                connectMsg.Username = session.Connection.UserName;
                connectMsg.RequestedCapabilities = session.Connection.getRequestCapabilities();

                var options = new Xml.Message.Options();
                options.VideoSetupProtocol = "RTSP";
                connectMsg.Options = options;

                mChallengeListener = new HandshakeChallengeListener(session, this);
                mRegisterExtListener = new HandshakeRegisteredExtAppListener(session, this);
                mDatabaseListener = new HandshakeDatabaseTransferCompleteListener(session, this);

                session.ApiConnection.register(mChallengeListener);
                session.ApiConnection.register(mRegisterExtListener);
                session.ApiConnection.register(mDatabaseListener);

                session.ApiConnection.sendMessage(
                        session.Marshaller.marshall(connectMsg));
                
                HandshakeState completeState = HandshakeState.NONE;    
                try {               
                    // TryTake returns false on timeout, or when the queue is closed and empty, as
                    // after Dispose.
                    if (mQueue.TryTake(out completeState, 
                        TimeSpan.FromSeconds(EPSWSession.LOGIN_WAIT_TIME_SECONDS))) {
                        Trace.WriteLine("HANDSHAKE STATE: " + completeState);
                        // Closing the queue makes any later Publish fail with
                        // InvalidOperationException, which Publish swallows.
                        mQueue.CompleteAdding();
                    } else {
                        // If the queue was already closed, as Dispose does, the wait was cancelled
                        // and no timeout error is raised.
                        if (mQueue.IsAddingCompleted) {
                            Trace.WriteLine(
                                  "The login process has shut down before completing.");
                            return;
                        }
                        mQueue.CompleteAdding();
                    }
                } catch (ObjectDisposedException) {
                    // Dispose ended the wait and freed the queue: a quiet return as above.
                    return;
                } catch(Exception e) {
                    throw new ServiceException(
                        "The login had a problem and was interrupted, please check your settings!",  
                        e);
                }
                // NONE is reported as a timeout, with the wait limit in the message.
                if (HandshakeState.NONE == completeState) {
                    throw new ServiceException(
                        string.Format(
                            "The login process has taken over {0} seconds.", 
                            EPSWSession.LOGIN_WAIT_TIME_SECONDS));
                }
                if (HandshakeState.ERROR == completeState) {
                    throw new ServiceException(
                        "There was an error in the login process, please check your configuration!");
                }
            }
        }

        // Used to publish a successful or unsuccessful login event to the 
        // queue.
        public void Publish(bool success, int msTimeout = 1000) {            
            // msTimeout is in milliseconds. Queuing COMPLETED or ERROR ends the wait in handshake;
            // an outcome after the queue was closed or disposed is dropped.
            try {
                mQueue.TryAdd(success 
                    ? HandshakeState.COMPLETED 
                    : HandshakeState.ERROR, msTimeout);
            } catch (InvalidOperationException) { }
        }

        public void Dispose() {                       
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing) {
            if (disposing) {
                // IsCompleted is false while adding is open or an item is still queued; closing
                // first makes a blocked TryTake in handshake return false.
                if (!mQueue.IsCompleted) {
                    mQueue.CompleteAdding();
                    // The short sleep gives that waiting thread a moment to see the closed queue;
                    // if it touches the queue after disposal, handshake catches
                    // ObjectDisposedException.
                    Thread.Sleep(10);
                }
                mQueue.Dispose();
            }
        }
    }
}
