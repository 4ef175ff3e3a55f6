using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;

namespace Selmenex.Commons.Ftp
{
    /// <summary>
    /// A file shared listener.
    /// </summary>
    internal class FileShareListenerImpl : IFileShareListener
    {
        private FtpClientManager mManager;
        private IFileProgress mFileProgress;

        /// <param name="fileProgress"> A <see cref="IFileProgress"/> </param>
        public FileShareListenerImpl(FtpClientManager clientManager, IFileProgress fileProgress)
        {
            mManager = clientManager;
            mFileProgress = fileProgress;
        }

        /// <summary>
        /// Update <see cref="IncidentFile"/> state to share complete.
        /// </summary>
        public void onCompleted(IncidentFile incidentFile)
        {
            // Each callback sets the state first and then passes the file to the manager, which
            // reads the new state.
            incidentFile.State = IncidentFile.EState.UPLOAD_COMPLETE;
            mManager.updateFileState(incidentFile, mFileProgress);
        }

        /// <summary>
        /// Update <see cref="IncidentFile"/> state to share failed.
        /// </summary>
        public void onFailed(IncidentFile incidentFile)
        {
            incidentFile.State = IncidentFile.EState.UPLOAD_FAILED;
            mManager.updateFileState(incidentFile, mFileProgress);
        }

        /// <summary>
        /// Share progress updates are ignored on purpose here; progress arrives through
        /// IFileProgress.
        /// </summary>
        public void onUpdate(IncidentFile incidentFile)
        {
        }
    }

}
