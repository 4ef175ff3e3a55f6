/*
 * Follows one named conduit of one incident and tells a weakly referenced video receive listener
 * when video starts or stops on it. Messages count only when their incident id and conduit name
 * match the ones given to the constructor. A video-type update whose flow looks like a URL calls
 * onVideoStart. A conduit removal calls onVideoStop and unregisters this listener, and an idle
 * flow status with receive not enabled unregisters it without a callback. All handler exceptions
 * are caught in OnMessage and reported as UNKNOWN.
 */
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System;

namespace Selmenex.Commons.Session.Listeners {
    /**
     * Video Receive Message Listener:
     *
     * Listens for xml messages that would traditionally be associated
     * with VideoReceiveListener.  
     */
    public class VideoReceiveMessageListener : IXmlMessageEventListener {
        /// <summary>
        /// Held weakly so that this message listener does not keep the video listener alive, and
        /// once that listener is collected, calls to it are skipped.
        /// </summary>
        private WeakReference<IVideoReceiveListener> mReference;
        private IInternalSession mSession;
        private string mIncidentId;
        private string mConduit;
        private IIncidentListenerController mController;

        public VideoReceiveMessageListener(IEPSession session, IVideoReceiveListener listener, string incidentNetId, string conduitName, IIncidentListenerController controller) {
            mSession = (IInternalSession)session;
            mReference = new WeakReference<IVideoReceiveListener>(listener);
            mIncidentId = incidentNetId;
            mConduit = conduitName;
            mController = controller;
        }

        public IMessageFilter Filter() {
            return new BasicMessageFilter()
                .addMessageType(MessageType.UpdateIncidentNetConduit)
                .addMessageType(MessageType.RemoveIncidentNetConduit)
                .addMessageType(MessageType.ConduitFlowStatus);
        }

        public void OnMessage(XmlEventMessage message) {
            try {
                // The try block covers the whole dispatch, so an exception from any handler or
                // callback is reported and never propagates.
                if (message != null && message.Message != null && mSession != null) {
                    switch (message.Message.getMessageType()) {
                        case MessageType.UpdateIncidentNetConduit:
                            handleUpdateIncidentNetConduit((UpdateIncidentNetConduit)message.Message);
                            break;
                        case MessageType.RemoveIncidentNetConduit:
                            handleRemoveIncidentNetConduit((RemoveIncidentNetConduit)message.Message);
                            break;
                        case MessageType.ConduitFlowStatus:
                            handleConduitFlowStatus((ConduitFlowStatus)message.Message);
                            break;
                        default:
                            break;
                    }
                }
            } catch (Exception e) {
                IVideoReceiveListener target;
                // The target can already be collected here, in which case the report text shows it
                // as empty.
                mReference.TryGetTarget(out target);
                mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in VideoReceive callback: " + target, new ServiceException(e));
            }
        }

        public void Shutdown(string reason) {}

        private void handleUpdateIncidentNetConduit(UpdateIncidentNetConduit conduit) {
            // String == compares ordinally and with case, and two null values count as equal.
            if (mIncidentId == conduit.IncidentNetId && mConduit == conduit.Name) {
                if ("video".Equals(conduit.Type, StringComparison.OrdinalIgnoreCase) == true) {
                    if (conduit.Flow != null && conduit.Flow.Contains("://")) {
                        IVideoReceiveListener target;
                        mReference.TryGetTarget(out target);
                        if (target != null) {
                            target.onVideoStart(conduit.Flow);
                        }
                    }
                }
            }
        }

        private void handleRemoveIncidentNetConduit(RemoveIncidentNetConduit conduit) {
            if (mIncidentId == conduit.IncidentNetId && mConduit == conduit.Name) {
                IVideoReceiveListener target;
                mReference.TryGetTarget(out target);
                if (target != null) {
                    target.onVideoStop();
                }
                // Runs even when the target is gone, so a removed conduit always ends this
                // listener's registration.
                removeListener();
            }
        }

        private void handleConduitFlowStatus(ConduitFlowStatus conduitFlowStatus) {
            if (mIncidentId == conduitFlowStatus.IncidentNetId && mConduit == conduitFlowStatus.Conduit) {
                //if FlowState No Flow, clean up video receive listener
                if ("idle".Equals(conduitFlowStatus.FlowState, StringComparison.OrdinalIgnoreCase) == true 
                        && conduitFlowStatus.RxEnable != true) {
                    removeListener();
                }
            }
        }

        /// <summary>
        /// Unregisters from the session and, if one was given, from the incident controller, after
        /// which no further messages reach this listener through them.
        /// </summary>
        private void removeListener() {
            mSession.removeListener(this);
            if (mController != null) {
                mController.removeListener(this);
            }
        }
    }
}
