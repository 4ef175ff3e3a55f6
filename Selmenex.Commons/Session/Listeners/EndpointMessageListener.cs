/*
 * Passes endpoint added, updated and removed messages to registered IEndpointListener callbacks
 * while the session is connected. Callbacks are held as weak references, so registering a listener
 * does not keep it alive, and collected listeners are skipped during dispatch. Each message type
 * maps to one callback method. Every live callback is invoked in registration order over a
 * snapshot of the list, and an exception from one callback is reported to the session's error
 * controller while the remaining callbacks still run.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session.Listeners
{
    public class EndpointMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        /// <summary>
        /// Changed under its own lock; dispatch runs over a copy, so a callback may be added or
        /// removed while a message is being dispatched.
        /// </summary>
        private List<WeakReference<IEndpointListener>> mReference = new List<WeakReference<IEndpointListener>>();

        public EndpointMessageListener(IEPSession session)
        {
            mSession = (IInternalSession)session;
        }

        /// <summary>
        /// Duplicates are not checked: registering the same listener twice adds two entries, so it
        /// is called twice per message and needs two removeCallback calls.
        /// </summary>
        public void addCallback(IEndpointListener listener)
        {
            lock (mReference) mReference.Add(new WeakReference<IEndpointListener>(listener));
        }

        private WeakReference<IEndpointListener>[] callbacks()
        {
            lock (mReference) return mReference.ToArray();
        }

        public void removeCallback(IEndpointListener listener)
        {
            // Removes the first entry whose live target is this listener; entries whose target has
            // been collected stay in the list. The break is required because the list is changed
            // inside the foreach, and continuing the enumeration would throw
            // InvalidOperationException.
            lock (mReference)
            foreach (WeakReference<IEndpointListener> reference in mReference)
            {
                if (reference.TryGetTarget(out IEndpointListener target))
                {
                    // Comparing interface-typed references checks identity, so a distinct but
                    // equal listener object is not removed.
                    if (target == listener)
                    {
                        mReference.Remove(reference);
                        break;
                    }
                }
            }
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter().addMessageType(MessageType.DefineEndpoint).addMessageType(MessageType.PRODUCED_UpdateEndpoint).addMessageType(MessageType.PRODUCED_RemoveEndpoint);
        }

        public void OnMessage(XmlEventMessage message)
        {
            // Messages are dropped without reaching any callback while the session is in any
            // status other than CONNECTED, and null messages or payloads are dropped too.
            if (mSession != null && SessionStatus.CONNECTED == mSession.SessionStatus && message != null && message.Message != null)
            {
                switch (message.Message.getMessageType())
                {
                    case MessageType.DefineEndpoint:
                        handleDefineEndpoint((DefineEndpoint)message.Message);
                        break;
                    case MessageType.PRODUCED_UpdateEndpoint:
                        handleUpdateEndpoint((ProducedUpdateEndpoint)message.Message);
                        break;
                    case MessageType.PRODUCED_RemoveEndpoint:
                        handleRemoveEndpoint((ProducedRemoveEndpoint)message.Message);
                        break;
                }
            }
        }

        private void handleUpdateEndpoint(ProducedUpdateEndpoint endpoint)
        {
            foreach (WeakReference<IEndpointListener> reference in callbacks())
            {
                IEndpointListener target = null;
                // A reference whose target has been collected is skipped silently.
                if (reference.TryGetTarget(out target))
                {
                    try
                    {
                        target.OnEndpointUpdated(endpoint);
                    }
                    catch (Exception e)
                    {
                        // Catching each callback's exception keeps one failing listener from
                        // stopping delivery to the listeners after it.
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in Endpoint callback: " + target, new ServiceException(e));
                    }
                }
            }
        }




        private void handleRemoveEndpoint(ProducedRemoveEndpoint endpoint)
        {
            foreach (WeakReference<IEndpointListener> reference in callbacks())
            {
                IEndpointListener target = null;
                if (reference.TryGetTarget(out target))
                {
                    try
                    {
                        target.OnEndpointRemoved(endpoint);
                    }
                    catch (Exception e)
                    {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in Endpoint callback: " + target, new ServiceException(e));
                    }
                }
            }

        }


        private void handleDefineEndpoint(DefineEndpoint endpoint)
        {
            foreach(WeakReference<IEndpointListener> reference in callbacks())
            {
                IEndpointListener target = null;
                if (reference.TryGetTarget(out target))
                {
                    try
                    {
                        target.OnEndpointAdded(endpoint);
                    }
                    catch (Exception e)
                    {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in Endpoint callback: " + target, new ServiceException(e));
                    }
                }
            }
        }


        public void Shutdown(string reason)
        {
        }
    }
}
