using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Selmenex.Commons.Session
{
    //
    // Summary:
    //     Instance of this class will listen on the application socket for a Challenge
    //     message. When it gets one, it will append the Username, Nonce, and Password together,
    //     and create a hash of that value. It will then construct a ChallengeResponse
    //     message containing that hash and send the message to the server. This is done
    //     so that the server can authenticate the client without increasing the chance
    //     of the client's password being stolen or manipulated. Since the Nonce is different
    //     every time a connection is made, users can't replay a connection and if the client's
    //     password is stolen, they can connect with the client's credentials but they can't
    //     see the resulting password.
    //     
    //     After this message is sent, the class automatically removes itself as a listener
    //     from the API, so it will never run again unless a new instance is created. This
    //     is done so that if the server were to send this Challenge message sometime in
    //     the future, the handshaking process wouldn't start again and the client wouldn't
    //     be able to send a ChallengeResponse.
    public class HandshakeChallengeListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;
        private EpswHandshake mHandshake;

        internal HandshakeChallengeListener(IInternalSession session, EpswHandshake handshake)
        {
            mSession = session;
            mHandshake = handshake;
        }

        public IMessageFilter Filter()
        {
            return new BasicMessageFilter().addMessageType(MessageType.Challenge);
        }

        public void OnMessage(XmlEventMessage message)
        {
            if (null != message && null != message.Message && null != mSession)
            {
                try
                {
                    Challenge challenge = (Challenge)message.Message;
                    // Format is "user:nonce:password"; changing the order or separator breaks
                    // authentication with the server.
                    string values = string.Format("{0}:{1}:{2}", mSession.Connection.UserName, challenge.Nonce, mSession.Connection.Password);
                    ChallengeResponse response = new ChallengeResponse();
                    response.Response = createCryptoResponse(values);
                    mSession.ApiConnection.sendMessage(mSession.Marshaller.marshall(response));
                }
                catch (Exception e)
                {
                    // On failure the handshake is published as failed, with a 1000 argument, so
                    // the waiting connect does not hang until its timeout.
                    mSession.ErrorController.OnError(CApiErrorListener.SEND_ERROR, "Error in sending ChallengeResponse to the server!", new ServiceException(e));
                    mHandshake.Publish(false, 1000);
                }

                // Removed after any Challenge, successful or not, so a later Challenge is ignored
                // by this instance.
                mSession.removeListener(this);
            }
		}

        public void Shutdown(string reason)
        {

        }

        private string createCryptoResponse(string values)
        {
            // The hash bytes are sent Base64-encoded as the response text.
            return Convert.ToBase64String(Selmenex.Util.StringHash.ToBytes(values));
        }
	}
}
