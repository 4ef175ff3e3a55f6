/*
 * Turns the running byte counts of a download into whole-percent progress for one incident file,
 * reporting to the IFileProgress only when the percentage changes. The expected size comes from
 * the file's Size, read as a count of 1024-byte units.
 */
using System;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Ftp
{
    internal class FtpCopyStreamRetrieveImpl
    {
        /// <summary>
        /// Shared by all instances and created by the first constructor call.
        /// </summary>
        private static Selmenex.Util.Log LOG;

        private int mPreviousProgress;
        private float mFileSize;
        private IFileProgress mFileProgress;
        private IncidentFile mIncidentFile;

        internal FtpCopyStreamRetrieveImpl(IncidentFile incidentFile, IFileProgress fileProgress)
        {
            if (LOG == null)
            {
                LOG = Selmenex.Util.LogFactory.Create("FtpCopyStreamRetrieveImpl", Selmenex.Util.LogFactory.CreateType);
            }
            mIncidentFile = incidentFile;
            mFileProgress = fileProgress;
            try
            {
                // e.g. a Size of "3" gives 3072 bytes. Text that isn't a whole number, or is too
                // large for a long, falls back to 0, which keeps progress at 0 so nothing is ever
                // reported.
                mFileSize = long.Parse(incidentFile.Size) * 1024;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                if (Selmenex.Util.Log.IsLevelEnabled(Selmenex.Util.LogLevel.Error))
                {
                    LOG.Write(Selmenex.Util.LogLevel.Error, "FtpCopyStreamRetrieveImpl - failed to get a valid file size for " + mIncidentFile + " using 0", e);
                }
                mFileSize = 0;
            }
        }

        #region FtpCopyStreamInterface Implementation
        public void bytesTransferred(long totalTransferred, int bytesTransferred, long streamSize)
        {
            // An unknown size (0) gives no percentage and stays at 0. e.g. 1536 of 3072 bytes
            // gives 50.
            var progress = mFileSize > 0 ? (int)((totalTransferred * 100) / mFileSize) : 0;

            // mPreviousProgress starts at 0, so a reading of 0 is never sent. It is updated before
            // the callback, so a throwing listener is not called again for the same value, and the
            // exception is only logged so the transfer goes on.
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
                        LOG.Write(Selmenex.Util.LogLevel.Error, "FtpCopyStreamRetrieveImpl - failed to update file progress on " + mFileProgress, e);
                    }
                }
            }
        }
        #endregion FtpCopyStreamInterface Implementation
    }

}
