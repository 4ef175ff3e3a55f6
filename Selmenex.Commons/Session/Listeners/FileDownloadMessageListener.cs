/*
 * Tracks a single IncidentFile download and turns matching file-conduit datagrams into
 * IFileDownloadListener callbacks. The session delivers only ConduitDatagram messages here, as
 * Filter requests. handleConduitDatagram drops datagrams about other files, reloads the
 * IncidentFile from the incident database and picks a callback from the datagram object's message
 * type and status. Each terminal outcome (removed, failed, ready, canceled) calls removeListener
 * before the callback, so the instance stops tracking.
 */
using System;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Session.Listeners
{
    public class FileDownloadMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        private IFileDownloadListener mListener;
        private IncidentFile mFile;
        private IIncidentListenerController mController;

        public FileDownloadMessageListener(IEPSession session, IFileDownloadListener listener, IncidentFile file, IIncidentListenerController controller)
        {
            // The explicit cast gives access to Database, ErrorController and removeListener; a
            // session object that does not implement IInternalSession makes the constructor throw
            // InvalidCastException.
            mSession = (IInternalSession)session;
            mListener = listener;
            mFile = file;
            mController = controller;
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter()
                .addMessageType(MessageType.ConduitDatagram);
        }

        public void OnMessage(XmlEventMessage message)
        {
            if ((message != null) && (message.Message != null) && (mSession != null))
            {
                MessageType type = message.Message.getMessageType();
                switch (type)
                {
                    case MessageType.ConduitDatagram:
                        handleConduitDatagram((ConduitDatagram)message.Message);
                        break;
                }
            }
        }

        public void Shutdown(string reason)
        {
        }

        private void handleConduitDatagram(ConduitDatagram datagram)
        {
            try
            {
                // The conduit name is matched ignoring case. The identifier test keeps the handler
                // to the one tracked file, so datagrams about other files fall through.
                if (("file".Equals(datagram.Conduit, StringComparison.OrdinalIgnoreCase)) && (datagram.Object != null)
                    && (mFile.Identifier.Equals(datagram.Object.Identifier)))
                {
                    BaseFile file = datagram.Object;
                    // With no listener the datagram is ignored and this instance stays registered.
                    if (mListener != null)
                    {
                        IncidentFile incidentFile = mSession.Database.getIncidentDatabaseWorker()
                            .findIncidentFile(file.Identifier);
                        switch (file.getMessageType())
                        {
                            case MessageType.FileUnavailableNotification:
                                removeListener();
                                mListener.onFileRemoved(incidentFile);
                                break;
                            case MessageType.FileDownloadResponse:
                                // Only "failed" and "completed", in any case, end the download.
                                // Any other status, such as a progress value, goes to onUpdate and
                                // keeps this instance registered for later datagrams.
                                if ("failed".Equals(file.Status, StringComparison.OrdinalIgnoreCase))
                                {
                                    removeListener();
                                    mListener.onFailed(incidentFile);
                                }
                                else if ("completed".Equals(file.Status, StringComparison.OrdinalIgnoreCase))
                                {
                                    removeListener();
                                    mListener.onReady(incidentFile);
                                }
                                else
                                {
                                    mListener.onUpdate(incidentFile);
                                }
                                break;
                            case MessageType.FileCancelDownloadResponse:
                                removeListener();
                                mListener.onCanceled(incidentFile);
                                break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // This also catches exceptions thrown by the listener's own callback. The report
                // includes the listener's ToString text and wraps the cause in a ServiceException.
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    "Critical error in FileDownload callback: " + mListener, new ServiceException(err));
            }
        }

        private void removeListener()
        {
            // Unregisters from the session first, then from the controller when one was supplied,
            // so neither keeps routing messages to this instance.
            mSession.removeListener(this);
            if (mController != null)
            {
                mController.removeListener(this);
            }
        }
    }
}
