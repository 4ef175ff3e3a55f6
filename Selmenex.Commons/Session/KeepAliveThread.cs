/*
 * Runs the keep-alive loop on its own thread. Each pass calls the timer's checkTime and then
 * sleeps 500 ms, until stop sets the flag, the timer is null or the thread is aborted.
 */
using Selmenex.Commons.Service;
using System.Threading;

namespace Selmenex.Commons.Session
{
    public class KeepAliveThread : IRunnable
    {
        private IKeepAliveTimer mTimer;

        /// <summary>
        /// Starts false, so a stop before run begins is kept; volatile because stop is called
        /// from another thread.
        /// </summary>
        private volatile bool mStop = false;

        public KeepAliveThread(IKeepAliveTimer timer)
        {
            mTimer = timer;
        }

        public void run()
        {
            while ( !mStop )
            {
                if (mTimer != null)
                {
                    try
                    {
                        mTimer.checkTime();
                        // checkTime may stop this loop itself; the sleep is then skipped and the
                        // loop ends at once.
                        if ( !mStop )
                            Thread.Sleep(500);
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort during checkTime or the sleep is recorded as a stop.
                        mStop = true;
                    }
                }
                else
                {
                    mStop = true;
                }
            }
        }

        public void stop()
        {
            mStop = true;
        }

        public bool isStop()
        {
            return mStop;
        }

    }
}
