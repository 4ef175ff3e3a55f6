/*
 * Starts each given action on a background task tied to one shared cancellation token and returns
 * the delegate's hash code; the task is not awaited, so its result and exceptions stay with it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Selmenex.Commons.Ftp
{
    internal class FtpThreadPool
    {
        private CancellationToken cancellation;

        public FtpThreadPool(CancellationToken cancelToken)
        {
            cancellation = cancelToken;
        }

        public int addProcessAndExecute(Action runnable)
        {
            int hash = runnable.GetHashCode();
            Task.Run(runnable, cancellation);
            return hash;
        }
    }
}
