/*
 * Watches the session's message stream to detect a silent server, and keeps the link alive from
 * both sides. OnMessage receives every message because its filter is null; each message resets the
 * start time and the retry count, and a KeepAliveRequest is also answered at once. A
 * KeepAliveThread created by startTimer calls checkTime about every half second. After the wait
 * period passes with no traffic, checkTime sends up to three KeepAliveRequest messages, then
 * reports KEEP_ALIVE_TIMEOUT_ERROR and stops. The message thread and the timer thread share the
 * start time and the retry count.
 */
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using System;
using System.Threading;

namespace Selmenex.Commons.Session
{
    class KeepAliveListener : IXmlMessageEventListener, IKeepAliveTimer
    {
        private IInternalSession mSession;

        private Thread mRunner;
        private KeepAliveThread mKeepAliveThread;
        /// <summary>
        /// Seconds of silence allowed before checkTime sends a request. It is read lazily from
        /// SessionData.KeepAliveWait while it is still zero or less; a non-positive setting gives
        /// 30.
        /// </summary>
        private double secWaitTime;
        /// <summary>
        /// Milliseconds to sleep after each request, read lazily from SessionData.KeepAliveTimeout.
        /// </summary>
        private int msecSleepTime;
        /// <summary>
        /// Time of the last activity in nanoseconds: a DateTime tick is 100 ns, so ticks times 100
        /// gives nanoseconds.
        /// </summary>
        private long nsecStartTime;

        /// <summary>
        /// Set only when the retries run out. After that, a ClientReconnecting message no longer
        /// calls stop.
        /// </summary>
        private bool mKeepAliveTimeout;

        /// <summary>
        /// Requests left before a timeout is declared; every incoming message resets this to 3.
        /// </summary>
        private int mRetryTimes = 3;

        public KeepAliveListener(IEPSession session)
        {
            // The cast throws InvalidCastException for a session that is not an IInternalSession.
            mSession = (IInternalSession)session;
            nsecStartTime = ((DateTime.Now.Ticks) * 100);
            // Starts the timer only if the session data already carries both keep-alive settings;
            // otherwise the first KeepAliveRequest tries again.
            startTimer();
        }

        public IMessageFilter Filter()
        {
            return null; //Null filter passes all messages
        }

        /// <exception cref="ServiceException"></exception>
        public void OnMessage(XmlEventMessage message)
        {
            nsecStartTime = ((DateTime.Now.Ticks) * 100);
            mRetryTimes = 3;

            try
            {
                if ((mSession != null) && (message != null) && (message.Message != null))
                {
                    switch (message.Message.getMessageType())
                    {
                        case MessageType.KeepAliveRequest:
                            mSession.ApiConnection.sendMessage(mSession.Marshaller.marshall(new KeepAliveResponse()));
                            // A timer that was never started, or that was stopped by a timeout or
                            // a reconnect, is restarted here when the server asks for a
                            // keep-alive.
                            if (!isRunning())
                            {
                                startTimer();
                            }
                            break;
                        case MessageType.PRODUCED_ClientReconnecting:
                            // After a timeout the timer has already stopped itself, so only a live
                            // timer is stopped here.
                            if (!mKeepAliveTimeout)
                                this.stop();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to the session's error controller instead of being thrown to
                // the caller.
                mSession.ErrorController.OnError(CApiErrorListener.KEEP_ALIVE_ERROR, "An error occured sending keep alive response to EPSW!", new ServiceException(ex));
            }
        }

        public long msSleepTime()
        { 
            if (mSession != null)
            {
                IEndpointSessionData data = mSession.SessionData;
                if ((msecSleepTime <= 0) && (data != null))
                {
                    // Example: a KeepAliveTimeout of 15 gives 15000 ms, and a missing or
                    // non-positive value gives 60000. The result is cached after the first read,
                    // so later changes to the session data are not picked up.
                    if (data.KeepAliveTimeout.HasValue && (data.KeepAliveTimeout.Value > 0))
                        msecSleepTime = (int)data.KeepAliveTimeout.Value * 1000;
                    else
                        msecSleepTime = 60000;
                }
            }
            return msecSleepTime;
        }

        public void checkTime()
        {
            if (mSession != null)
            {
                double diffSecTime;
                IEndpointSessionData data = mSession.SessionData;
                if ((secWaitTime <= 0) && (data != null))
                {
                    if (data.KeepAliveWait.HasValue)
                    {                 
                        if (data.KeepAliveWait.HasValue && (data.KeepAliveWait.Value > 0))
                            secWaitTime = data.KeepAliveWait.Value;
                        else
                            secWaitTime = 30;
                    }
                }

                // Seconds since the last message. For example, 45 s of silence is 45e9 ns, which
                // divided by 1e9 gives 45 and meets a 30 s wait.
                diffSecTime = ((DateTime.Now.Ticks * 100) - currentStartTime()) / 1e9;

                if (diffSecTime >= secWaitTime)
                {
                    // Example with a 30 s wait, a 60 s timeout and no traffic: requests go out at
                    // about 30, 90 and 150 s. The next check, at about 210 s, finds no retries
                    // left and reports the timeout.
                    if (mRetryTimes > 0)
                    {
                        // Counted before the request goes out, so a reply during the sleep below
                        // restores all 3 retries.
                        mRetryTimes--;
                        try
                        {
                            mSession.ApiConnection.sendMessage(mSession.Marshaller.marshall(new KeepAliveRequest()));
                            // The sleep runs on the timer thread, so checkTime blocks for the
                            // whole timeout and the loop resumes only afterwards.
                            Thread.Sleep((int)msSleepTime());
                        }
                        catch (Exception ex)
                        {
                            if (mSession.ErrorController != null)
                            {
                                mSession.ErrorController.OnError(CApiErrorListener.KEEP_ALIVE_ERROR, "An error occured sending keep alive to EPSW!", new ServiceException(ex));
                            }
                        }
                    }
                    else
                    {
                        mKeepAliveTimeout = true;
                        mSession.ErrorController.OnError(CApiErrorListener.KEEP_ALIVE_TIMEOUT_ERROR, "Reached limit to contact successfully the EPSW!", new ServiceException("EPSW Timeout!"));
                        this.stop();
                    }
                }
            }
            else
            {
                this.stop();
            }
        }

        public void stop()
        {
            Shutdown("called");
        }

        public void Shutdown(string reason)
        {
            if (mKeepAliveThread != null)
                mKeepAliveThread.stop();

            // The timer thread stopping itself ends its loop by the flag alone.
            if ((mRunner != null) && mRunner.IsAlive && mRunner != Thread.CurrentThread)
            {
                // i counts from 5 down to 0, giving six checks 100 ms apart. The thread gets up to
                // about 600 ms to end on its own before it is aborted.
                for (int i = 5; (i >= 0); i--)
                {
                    Thread.Sleep(100);
                    if (!mRunner.IsAlive)
                        break;
                }
                if (mRunner.IsAlive)
                    mRunner.Abort();
            }
        }

        public long currentStartTime()
        {
            return nsecStartTime;
        }

        public bool isRunning()
        {
            bool bRes = false;
            // False while no timer thread has been created.
            if (mKeepAliveThread != null)
                bRes = !mKeepAliveThread.isStop();
            return bRes;
        }

        private void startTimer()
        {
            if (mSession != null)
            {
                IEndpointSessionData data = mSession.SessionData;
                // Both settings must be present. Otherwise no thread is made and isRunning stays
                // false.
                if (data != null && data.KeepAliveWait.HasValue &&
                    data.KeepAliveTimeout.HasValue)
                {
                    mKeepAliveThread = new KeepAliveThread(this);
                    mRunner = new Thread(mKeepAliveThread.run);
                    mRunner.Start();
                }
            }
        }
    }
}
