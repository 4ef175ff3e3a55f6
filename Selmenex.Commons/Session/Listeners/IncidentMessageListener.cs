/*
 * Broadcasts incident creation and removal to any number of IIncidentListener instances held
 * through weak references. Callers register and unregister with addCallback and removeCallback.
 * Filter subscribes to PRODUCED_DefineIncident and RemoveIncidentNet. OnMessage acts only while
 * the session is CONNECTED and hands each message to every listener that is still alive. A
 * listener that throws is reported through the session's ErrorController, and the remaining
 * listeners are still called.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Session.Listeners
{
    public class IncidentMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        /// <summary>
        /// Entries whose target has been collected are never pruned; they stay in the list and are
        /// skipped during dispatch.
        /// </summary>
        private List<WeakReference<IIncidentListener>> mReference = new List<WeakReference<IIncidentListener>>();

        public IncidentMessageListener(IEPSession session)
        {
            mSession = (IInternalSession)session;
        }

        public void addCallback(IIncidentListener listener)
        {
            // No duplicate check: adding the same listener twice stores two entries, and that
            // listener then receives each event twice.
            mReference.Add(new WeakReference<IIncidentListener>(listener));
        }

        public void removeCallback(IIncidentListener listener)
        {
            // Removes only the first live entry that refers to the same instance. Collected
            // entries and other duplicates stay.
            foreach (WeakReference<IIncidentListener> reference in mReference)
            {
                IIncidentListener target = null;
                if ((reference.TryGetTarget(out target)) && (target == listener))
                {
                    // The break right after Remove is required, because continuing the foreach
                    // over a modified List would throw InvalidOperationException.
                    mReference.Remove(reference);
                    break;
                }
            }
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter()
                .addMessageType(MessageType.PRODUCED_DefineIncident)
                .addMessageType(MessageType.RemoveIncidentNet);
        }

        public void OnMessage(XmlEventMessage message)
        {
            // Messages received while the session is not CONNECTED are dropped for all listeners.
            if ((mSession != null) && (SessionStatus.CONNECTED == mSession.SessionStatus))
            {
                if (message != null && message.Message != null)
                {
                    MessageType type = message.Message.getMessageType();
                    switch (type)
                    {
                        case MessageType.RemoveIncidentNet:
                            handleRemoveIncidentNet((RemoveIncidentNet)message.Message);
                            break;

                        case MessageType.PRODUCED_DefineIncident:
                            handleDefineIncidentNet((ProducedDefineIncident)message.Message);
                            break;
                    }
                }
            }
        }

        public void Shutdown(string reason)
        {

        }

        private void handleRemoveIncidentNet(RemoveIncidentNet removeIncidentNet)
        {
            // Iterates the shared list directly, so addCallback or removeCallback called from
            // inside a listener callback would invalidate this enumeration.
            foreach (WeakReference<IIncidentListener> reference in mReference)
            {
                IIncidentListener listener = null;

                if (reference.TryGetTarget(out listener))
                {
                    // A null message is only logged as a warning; it is still passed on to each
                    // listener.
                    if (removeIncidentNet == null)
                    {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                            "Warning in Incident callback: sending a NULL RemoveIncidentNet to listeners.", null);
                    }

                    // The try sits around each single call, so a failing listener does not stop
                    // delivery to the ones after it.
                    try
                    {
                        listener.OnIncidentRemoved(removeIncidentNet);
                    }
                    catch (Exception err)
                    {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                            "Critical error in Incident callback: " + listener, new ServiceException(err));
                    }
                }
            }
        }

        private void handleDefineIncidentNet(ProducedDefineIncident defineIncidentNet)
        {
            foreach (WeakReference<IIncidentListener> reference in mReference)
            {
                IIncidentListener listener = null;

                if (reference.TryGetTarget(out listener))
                {
                    try
                    {
                        // The produced message is passed through unchanged with no database
                        // lookup.
                        listener.OnIncidentAdded(defineIncidentNet);
                    }
                    catch (Exception err)
                    {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN,
                            "Critical error in Incident callback: " + listener, new ServiceException(err));
                    }
                }
            }
        }
    }
}
