using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System.Linq;

namespace Selmenex.Commons.Session
{
    // Summary:
    //     Instance of this class will listen on the application socket for a RegisteredExtApp
    //     message. When it gets one, it will process the data associated with the message.
    //     The data that is sent to us in this message will used to field the privileges
    //     of the client. This is done to inform the client of the extent of their abilities,
    //     such as the type and number of incidents they can create, the number of invitees
    //     they can invite to an incident, the maximum bandwidth/number bytes they can send
    //     over the system, as well as other parameters as needed. The client can then make
    //     decisions based on these values in their application.
    //     
    //     After this message is processed, the class automatically removes itself as a
    //     listener from the API, so it will never run again unless a new instance is created.
    //     This is done so that if the server were to send this RegisteredExtApp message
    //     sometime in the future, this process won't start again and any progress won't
    //     be stopped.
    public class HandshakeRegisteredExtAppListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        private EpswHandshake mHandshake;

        /// <summary>
        /// The cast throws InvalidCastException if the session is not also an IInternalSession.
        /// </summary>
        internal HandshakeRegisteredExtAppListener(IEPSession session, EpswHandshake handshake)
        {
            mSession = (IInternalSession)session;
            mHandshake = handshake;
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter().addMessageType(MessageType.RegisteredExtApp);
        }

        public void OnMessage(XmlEventMessage message)
        {
            if (null != message && null != message.Message && null != mSession)
            {
                RegisteredExtApp registeredExtApp = (RegisteredExtApp)message.Message;
                // SessionData must be set before the listeners, since shutdown compares file
                // owners against SessionData.EndpointId.
                mSession.SessionData = registeredExtApp;
                // Does not publish success; the handshake waits for DatabaseTransferComplete to
                // finish.
                mSession.registerInitialListeners();
                // not waiting on database to finish, can resume now
            }
            else
            {
                // If mSession is null this line throws NullReferenceException, because the else
                // branch also runs for a missing session.
                mSession.ErrorController.OnError(CApiErrorListener.RECEIVE_ERROR, "Error receiving RegisteredExtApp message!", new ServiceException("Error receiving RegisteredExtApp message!"));
                mHandshake.Publish(false, 1000);
            }

            // One-shot removal, so a second RegisteredExtApp does not re-register listeners or
            // replace SessionData.
            mSession.removeListener(this);
        }

        public void Shutdown(string reason)
        {

        }
    }
}
