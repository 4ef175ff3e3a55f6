/*
 * Waits for the outcome of a video share on one incident and reports it once to a weakly
 * referenced share listener. An UpdateIncidentNetConduit for this incident, whose conduit name
 * equals the connection's Ivnic and which carries a flow, delivers onStreamReady. A UserMessage of
 * type Error, from any incident, delivers onError. Both paths unregister this listener before the
 * callback, so the first such message ends its role.
 */
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System;

namespace Selmenex.Commons.Session.Listeners {
    /**
     * Video Share Message Listener:
     *
     * Listens for xml messages that would traditionally be associated
     * with VideoShareListener.  
     */
    public class VideoShareMessageListener : IXmlMessageEventListener {
        private IInternalSession mSession;
        private string mIncidentId;
        /// <summary>
        /// Non-generic WeakReference, so Target is read with an "as" cast, which yields null once
        /// the listener is collected or when the object is of another type.
        /// </summary>
        private WeakReference mReference;
        private IIncidentListenerController mController;

        public VideoShareMessageListener(IEPSession session, string incidentId, IVideoShareListener listener, IIncidentListenerController controller) {
            mSession = (IInternalSession)session;
            mIncidentId = incidentId;
            mReference = new WeakReference(listener);
            mController = controller;
        }

        public IMessageFilter Filter() {
            return new BasicMessageFilter()
                .addMessageType(MessageType.UpdateIncidentNetConduit)
                .addMessageType(MessageType.UserMessage);
        }

        public void OnMessage(XmlEventMessage message) {
            if (message != null && message.Message != null && mSession != null) {
                switch (message.Message.getMessageType()) {
                    case MessageType.UpdateIncidentNetConduit:
                        handleUpdateIncidentNetConduit((UpdateIncidentNetConduit)message.Message);
                        break;
                    case MessageType.UserMessage:
                        handleUserMessage((UserMessage)message.Message);
                        break;
                    default:
                        break;
                }
            }
        }

        public void Shutdown(string reason) {}

        private void handleUpdateIncidentNetConduit(UpdateIncidentNetConduit conduit) {
            // The conduit is matched against the connection's Ivnic rather than a name stored in
            // this object, and the incident id must also match.
            if (mIncidentId == conduit.IncidentNetId && mSession.Connection.Ivnic == conduit.Name) {
                if (conduit.Flow != null) {
                    // Removal comes before the callback, so the listener stays unregistered even
                    // when the callback throws.
                    removeListener();
                    try {
                        IVideoShareListener destination = mReference.Target as IVideoShareListener;
                        if (destination != null) {
                            destination.onStreamReady(conduit.Flow);
                        }
                    } catch (Exception e) {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in VideoShare callback: " + (mReference.Target as IVideoShareListener), new ServiceException(e));
                    }
                }
            }
        }

        private void handleUserMessage(UserMessage message) {
            // Matches Error in any case and does not check the incident, so any error user message
            // ends the share.
            if ("Error".Equals(message.Type, StringComparison.OrdinalIgnoreCase) == true) {
                removeListener();
                try {
                    IVideoShareListener destination = mReference.Target as IVideoShareListener;
                    if (destination != null) {
                        destination.onError(message);
                    }
                } catch (Exception e) {
                    mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in VideoShare callback: " + (mReference.Target as IVideoShareListener), new ServiceException(e));
                }
            }
        }

        /// <summary>
        /// Unregisters from the session and, if one was given, from the incident controller.
        /// </summary>
        private void removeListener() {
            mSession.removeListener(this);
            if (mController != null) {
                mController.removeListener(this);
            }
        }
    }
}
