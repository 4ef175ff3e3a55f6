/*
 * Tracks a single IncidentFile share and reports its outcome to an IFileShareListener. The session
 * delivers ConduitDatagram messages through Filter and OnMessage. handleConduitDatagram keeps only
 * file-conduit datagrams for the tracked identifier, reloads the IncidentFile from the database
 * and branches on the object's message type. A FileAvailableNotification and a FileShareResponse
 * with status "completed" both end in onCompleted, and "failed" ends in onFailed; each of these
 * calls removeListener first.
 */
using System;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Session.Listeners
{
    public class FileShareMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        private IFileShareListener mListener;
        private IncidentFile mFile;
        private IIncidentListenerController mController;

        public FileShareMessageListener(IEPSession session, IFileShareListener listener, IncidentFile file, IIncidentListenerController controller)
        {
            // The explicit cast gives access to Database, ErrorController and removeListener; a
            // session that does not implement IInternalSession fails with InvalidCastException
            // here.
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
                // Unlike the download listener, this compares identifiers with == rather than
                // Equals; the conduit name is still matched ignoring case.
                if (("file".Equals(datagram.Conduit, StringComparison.OrdinalIgnoreCase)) && (datagram.Object != null)
                    && (mFile.Identifier == datagram.Object.Identifier))
                {
                    BaseFile file = datagram.Object;
                    // A null listener means matching datagrams are ignored and this instance is
                    // never unregistered.
                    if (mListener != null)
                    {
                        IncidentFile incidentFile = mSession.Database.getIncidentDatabaseWorker()
                            .findIncidentFile(file.Identifier);
                        switch (file.getMessageType())
                        {
                            // An availability notification counts as completion, so the listener
                            // gets onCompleted whether completion arrives this way or as a
                            // "completed" status.
                            case MessageType.FileAvailableNotification:
                                removeListener();
                                mListener.onCompleted(incidentFile);
                                break;
                            case MessageType.FileShareResponse:
                                // Any status other than "failed" or "completed" only reports
                                // progress through onUpdate and leaves this instance registered.
                                if ("failed".Equals(file.Status, StringComparison.OrdinalIgnoreCase))
                                {
                                    removeListener();
                                    mListener.onFailed(incidentFile);
                                }
                                else if ("completed".Equals(file.Status, StringComparison.OrdinalIgnoreCase))
                                {
                                    removeListener();
                                    mListener.onCompleted(incidentFile);
                                }
                                else
                                {
                                    mListener.onUpdate(incidentFile);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions from the database lookup or from the listener callback are reported
                // here with the listener's ToString text.
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                    "Critical error in FileShare callback: " + mListener, new ServiceException(err));
            }
        }

        private void removeListener()
        {
            // Removal happens in both the session and the optional controller so that neither
            // keeps delivering to this instance.
            mSession.removeListener(this);
            if (mController != null)
            {
                mController.removeListener(this);
            }
        }
    }
}
