/*
 * Runs incident file transfers by pairing an FTP client with messages sent over the session on the
 * "file" conduit. Uploads are queued on a thread pool built around a cancellation token that both
 * shutdown and Dispose cancel. Each queued upload moves bytes over FTP unless the connection is a
 * local instance, then announces the file with a share request. Downloads send their request at
 * once, and a registered listener handles the reply, using this manager and the pool. State
 * changes go through updateFileState, which saves the file and then notifies the progress
 * callback.
 */
using Selmenex.Commons.Data;
using System;
using System.IO;
using System.Threading;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Service;

using Selmenex.Commons.Session.Listeners;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Util;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Commons.Session;

namespace Selmenex.Commons.Ftp
{
    public class FtpClientManager : IDisposable
    {
        private IInternalSession mSession;
        private IFtpClient mFtpClient;
        private FtpThreadPool mFtpThreadPool;

        private CancellationTokenSource canceller;

        /// <summary>
        /// The session must implement IInternalSession, because every member below dereferences
        /// mSession.
        /// </summary>
        public FtpClientManager(IEPSession session, IFtpClient ftpClient)
        {
            mSession = session as IInternalSession;
            mFtpClient = ftpClient;
            canceller = new CancellationTokenSource();
            // The pool gets the token from canceller, so cancelling canceller is how shutdown and
            // Dispose reach queued work.
            mFtpThreadPool = new FtpThreadPool(canceller.Token);
        }

        public void shutdown()
        {
            // This only cancels and keeps the source, so Dispose can still run later; after
            // Dispose, canceller is null and this does nothing.
            if (mFtpThreadPool != null && canceller != null)
            {
                canceller.Cancel();
            }
        }

        public IFtpClient getFtpClient()
        {
            return mFtpClient;
        }

        public void sendFile(FileInfo file, IFileProgress fileShareProgress, IncidentFile incidentFile, IIncidentListenerController listenerController)
        {
            // The reply listener is registered before the job is queued, so it exists before any
            // share request can be sent.
            FileShareListenerImpl fileShareListener = new FileShareListenerImpl(this, fileShareProgress);
            listenerController.addListener(new FileShareMessageListener(
                mSession,
                fileShareListener, 
                incidentFile, 
                listenerController));
            // The body runs on the pool, so sendFile returns before the upload finishes and
            // reports results only through fileShareProgress.
            mFtpThreadPool.addProcessAndExecute(() =>
            {
                incidentFile.State = IncidentFile.EState.UPLOADING;
                updateFileState(incidentFile, fileShareProgress);
                ConduitDatagram fileShareRequest = new ConduitDatagram
                {
                    Conduit = "file",
                    SourceEndpointId = mSession.SessionData.EndpointId,
                    IncidentNetId = incidentFile.IncidentId
                };
                // A local instance announces the full path and skips the FTP upload; a remote one
                // uploads first and, once that succeeds, announces only the file name.
                if (!mSession.Connection.LocalInstance)
                {
                    // If FTP fails, the file is marked UPLOAD_FAILED and the job returns without
                    // sending a share request.
                    if (!mFtpClient.sendFile(file, incidentFile, fileShareProgress))
                    {
                        incidentFile.State = IncidentFile.EState.UPLOAD_FAILED;
                        updateFileState(incidentFile, fileShareProgress);
                        return;
                    }
                    fileShareRequest.Object = new FileShareRequest
                    {
                        Identifier = incidentFile.Identifier,
                        Location = file.Name
                    };
                }
                else
                {
                    fileShareRequest.Object = new FileShareRequest
                    {
                        Identifier = incidentFile.Identifier,
                        Location = file.FullName
                    }; 
                }

                // Only ServiceException is caught here; it marks the file UPLOAD_FAILED, the same
                // as an FTP failure.
                try
                {
                    mSession.sendMessage(fileShareRequest);
                }
                catch (ServiceException)
                {
                    incidentFile.State = IncidentFile.EState.UPLOAD_FAILED;
                    updateFileState(incidentFile, fileShareProgress);
                }
            });
        }

        /// <summary>
        /// Unlike sendFile, this runs on the caller's thread, so an exception from sendMessage
        /// reaches the caller with the file left DOWNLOAD_PENDING.
        /// </summary>
        public void retrieveFile(IncidentFile incidentFile, string destinationFile, IFileProgress fileProgress, IIncidentListenerController listenerController)
        {
            incidentFile.State = IncidentFile.EState.DOWNLOAD_PENDING;
            updateFileState(incidentFile, fileProgress);

            ConduitDatagram fileDownloadWrapper = new ConduitDatagram
            {
                Conduit = "file",
                IncidentNetId = incidentFile.IncidentId,
                SourceEndpointId = mSession.SessionData.EndpointId
            };
            FileDownloadRequest fileDownloadRequest = new FileDownloadRequest
            {
                Identifier = incidentFile.Identifier,
                SourceEndpointId = incidentFile.SourceEndpointId
            };
            // Remote peers are given the identifier as destination; a local instance gets an
            // absolute path, so "out/a.txt" is resolved against the current working directory.
            if (!mSession.Connection.LocalInstance)
                fileDownloadRequest.Destination = incidentFile.Identifier;
            else
                fileDownloadRequest.Destination = Path.GetFullPath(destinationFile);
            fileDownloadWrapper.Object = fileDownloadRequest;

            IFileDownloadListener fileDownloadListener = 
                new FileDownloadListenerImpl(mSession, this, destinationFile, fileProgress, mFtpThreadPool);
            // The listener is added before the request goes out, so the reply always has a
            // handler.
            listenerController.addListener(new FileDownloadMessageListener(mSession, fileDownloadListener, incidentFile, listenerController));
            mSession.sendMessage(fileDownloadWrapper);
        }

        /// <summary>
        /// If the database update throws, onStateChange is skipped and the error is reported
        /// instead; nothing escapes, so upload jobs keep running after a failed update.
        /// </summary>
        internal void updateFileState(IncidentFile file, IFileProgress fileProgress)
        {
            try
            {
                mSession.Database.getIncidentDatabaseWorker().updateIncidentFile(file);
                fileProgress.onStateChange(file);
            }
            catch (Exception e)
            {
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Error updating file state for " + file, new ServiceException(e));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && canceller != null)
            {
                canceller.Cancel();
                canceller.Dispose();
            }
            // Clearing canceller even when disposing is false makes later Dispose and shutdown
            // calls skip the cancel.
            canceller = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
