using Selmenex.Commons.Data;
using Selmenex.Commons.Session;

namespace Selmenex.Commons.Ftp
{
    /// <summary>
    /// Handler for when a file has been downloaded.
    /// </summary>
    internal class FileDownloadListenerImpl : Listeners.IFileDownloadListener
    {
        private string mDestinationFile;
        private IInternalSession mSession;
        private FtpClientManager mClientManager;
        private IFileProgress mFileProgress;
        private FtpThreadPool mFtpThreadPool;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session">The IEP session</param>
        /// <param name="clientManager">The FtolClientManager</param>
        /// <param name="destinationFile">The destination local file to be saved</param>
        /// <param name="fileProgress"> A <see cref="IFileProgress"/> </param>
        /// <param name="threadPool"> Thread pool </param>
        internal FileDownloadListenerImpl(IEPSession session, FtpClientManager clientManager, string destinationFile, IFileProgress fileProgress, FtpThreadPool threadPool)
        {
            mSession = (IInternalSession)session;
            mDestinationFile = destinationFile;
            mFileProgress = fileProgress;
            mClientManager = clientManager;
            mFtpThreadPool = threadPool;
        }

        /// <summary>
        /// Update incident file state to able be downloaded.
        /// </summary>
        public void onUpdate(IncidentFile file)
        {
            // A download update means the file is still being prepared; it does not report
            // progress.
            file.State = IncidentFile.EState.DOWNLOAD_PREPARING;
            mClientManager.updateFileState(file, mFileProgress);
        }

        /// <summary>
        /// Update incident file state to failed.
        /// </summary>
        public void onFailed(IncidentFile file)
        {
            file.State = IncidentFile.EState.DOWNLOAD_FAILED;
            mClientManager.updateFileState(file, mFileProgress);
        }

        public void onFileRemoved(IncidentFile file)
        {
            // A file removed on the server is reported the same way as a failed download.
            file.State = IncidentFile.EState.DOWNLOAD_FAILED;
            mClientManager.updateFileState(file, mFileProgress);
        }

        /// <summary>
        /// Update incident file state to canceled.
        /// </summary>
        public void onCanceled(IncidentFile file)
        {
            file.State = IncidentFile.EState.DOWNLOAD_CANCELED;
            mClientManager.updateFileState(file, mFileProgress);
        }

        /// <summary>
        /// Called when the server has the file ready. A local instance finds it in place already; a
        /// remote one fetches it from the ftp server on the pool and reports how that ended.
        /// </summary>
        public void onReady(IncidentFile file)
        {
            if(mSession.Connection.LocalInstance)
            {
                file.State = IncidentFile.EState.DOWNLOAD_COMPLETE;
                mClientManager.updateFileState(file, mFileProgress);
            }
            else
            {
                mFtpThreadPool.addProcessAndExecute(() =>
                {
                    file.State = IncidentFile.EState.DOWNLOADING;
                    mClientManager.updateFileState(file, mFileProgress);
                    bool retrieved = mClientManager.getFtpClient().retrieveFile(file, new System.IO.FileInfo(mDestinationFile), mFileProgress);
                    file.State = retrieved ? IncidentFile.EState.DOWNLOAD_COMPLETE : IncidentFile.EState.DOWNLOAD_FAILED;
                    mClientManager.updateFileState(file, mFileProgress);
                });
            }
        }
    }
}
