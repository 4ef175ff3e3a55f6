/*
 * Waits for the reply to one incident-creation request, passes it to a caller-supplied
 * ICreateIncidentListener, and then stops listening. The constructor registers the instance in a
 * static set so that it stays reachable, and it holds the caller's listener only through a weak
 * reference. A DefineIncidentNet for this incident and this session's endpoint leads to onCreate,
 * and an Error user message leads to onError. Either outcome unregisters the instance from the
 * session and from the static set before the callback runs.
 */
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Selmenex.Commons.Session.Listeners
{
    public class CreateIncidentMessageListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        /// <summary>
        /// This is weak so that this object does not keep the caller's callback alive; if the
        /// callback has been collected, the reply still ends the wait but no callback is called.
        /// </summary>
        private WeakReference mReference;
        private string mIncidentName;

        /// <summary>
        /// The session holds its listeners weakly; a listener waiting for its reply is kept here
        /// until the reply arrives.
        /// </summary>
        private static readonly HashSet<CreateIncidentMessageListener> WAITING = new HashSet<CreateIncidentMessageListener>();

        public CreateIncidentMessageListener(IEPSession session, ICreateIncidentListener listener, string incidentName)
        {
            mSession = (IInternalSession)session;
            mReference = new WeakReference(listener);
            mIncidentName = incidentName;
            // Every instance is held from construction until a matching reply or error arrives,
            // and an instance that never gets one stays in the set.
            lock (WAITING) WAITING.Add(this);
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter().addMessageType(MessageType.DefineIncidentNet).addMessageType(MessageType.UserMessage);
        }

        public void OnMessage(XmlEventMessage message)
        {
            if (message != null && message.Message != null && mSession != null)
            {
                switch(message.Message.getMessageType())
                {
                    case MessageType.DefineIncidentNet:
                        handleDefineIncidentNet((DefineIncidentNet)message.Message);
                        break;
                    case MessageType.UserMessage:
                        handleUserMessage((UserMessage)message.Message);
                        break;
                }
            }
        }

        private void handleDefineIncidentNet(DefineIncidentNet defineIncidentNet)
        {
            // Both the incident name and this session's endpoint name must match; a definition for
            // another incident or another endpoint is ignored, and the listener keeps waiting.
            if (defineIncidentNet.IncidentNetName.Equals(mIncidentName) && defineIncidentNet.EndpointName.Equals(mSession.SessionData.Name))
            {
                // Unregistering comes before the callback, so once removal has taken effect no
                // further message reaches this listener.
                mSession.removeListener(this);
                lock (WAITING) WAITING.Remove(this);
                try
                {
                    if (mReference.Target is ICreateIncidentListener listener)
                    {
                        listener.onCreate(defineIncidentNet);
                    }
                }
                catch (Exception e)
                {
                    // A callback exception is reported as UNKNOWN to the session's error
                    // controller and does not propagate to the code that dispatched the message.
                    mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in CreateIncidentListener callback: " + mReference.Target, new ServiceException(e));
                }
            }
        }

        private void handleUserMessage(UserMessage message)
        {
            // Only the type is checked, ignoring case; an Error user message ends the wait
            // whatever incident it concerns, and other user messages are ignored.
            if (message.Type.Equals("Error", StringComparison.OrdinalIgnoreCase))
            {
                mSession.removeListener(this);
                lock (WAITING) WAITING.Remove(this);
                try
                {
                    if (mReference.Target is ICreateIncidentListener listener)
                    {
                        listener.onError(message);
                    }
                }
                catch (Exception e)
                {
                    mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, "Critical error in CreateIncidentListener callback: " + mReference.Target, new ServiceException(e));
                }
            }
        }

        public void Shutdown(string reason)
        {
            // Do nothing
        }
    }
}
