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
        /// Called to indicated new file download from ftp server. Ensuring download has completed.
        /// </summary>
        public void onReady(IncidentFile file)
        {
            // Only notify session locally
            //
            if(mSession.Connection.LocalInstance)
            {
                file.State = IncidentFile.EState.DOWNLOAD_COMPLETE;
                mClientManager.updateFileState(file, mFileProgress);
            }
        }
    }
}
