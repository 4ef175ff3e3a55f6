/*
 * Reports upload progress for one incident file as whole percentages of the local file's length,
 * which is read once when the object is built. The listener hears only about changes, and an
 * exception it throws is logged and swallowed so the upload goes on.
 */
using System;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Ftp
{
    internal class FtpCopyStreamShareImpl
    {
        private static Selmenex.Util.Log LOG;

        private string mFile;
        private int mPreviousProgress;
        private long mFileSize;
        private IncidentFile mIncidentFile;
        private IFileProgress mFileProgress;

        internal FtpCopyStreamShareImpl(string file, IncidentFile incidentFile, IFileProgress fileProgress)
        {
            mFile = file;
            mIncidentFile = incidentFile;
            mFileProgress = fileProgress;
            // Read at construction, so the file must exist now; any growth after this point isn't
            // reflected.
            mFileSize = new System.IO.FileInfo(file).Length;
            if (LOG == null)
            {
                LOG = Selmenex.Util.LogFactory.Create("FtpCopyStreamRetrieveImpl", Selmenex.Util.LogFactory.CreateType);
            }
        }

        #region FtpCopyStreamInterface Implementation
        public void bytesTransferred(long totalTransferred, int bytesTransferred, long streamSize)
        {
            // Truncated, not rounded: e.g. 4096 of 10000 bytes gives 40.96, reported as 40.
            var progress = (int)(100d * totalTransferred / mFileSize);

            if ((progress != mPreviousProgress))
            {
                mPreviousProgress = progress;
                try
                {
                    mFileProgress.onProgress(mIncidentFile, progress);
                }
                catch (Exception e)
                {
                    if (Selmenex.Util.Log.IsLevelEnabled(Selmenex.Util.LogLevel.Error))
                    {
                        LOG.Write(Selmenex.Util.LogLevel.Error, "FtpCopyStreamShareImpl - failed to update file progress on " + mFileProgress, e);
                    }
                }
            }
        }
        #endregion FtpCopyStreamInterface Implementation
    }

}
