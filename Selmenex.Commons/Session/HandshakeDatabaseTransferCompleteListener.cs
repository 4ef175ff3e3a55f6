using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Util;
using System.IO;

namespace Selmenex.Commons.Session
{
	// Summary:
	//     Instance of this class will listen on the application socket for a DatabaseTransferComplete
	//     message. When it gets one, it will invoke the EpswHandshake.Publish method.
	//     
	//     After this happens, the class automatically removes itself as a listener from
	//     the API, so it will never run again.
	public class HandshakeDatabaseTransferCompleteListener : IXmlMessageEventListener
	{
		#region LOG
		private static Log LOG;
		#endregion

		private IInternalSession mSession;
		private EpswHandshake mHandshake;
		
		/// <summary>
		/// The cast throws InvalidCastException if the session is not also an IInternalSession.
		/// </summary>
		internal HandshakeDatabaseTransferCompleteListener(IEPSession session, EpswHandshake handshake)
		{
			mSession = (IInternalSession)session;
			mHandshake = handshake;
			#region LOG
			if (LOG == null)
			{
				LOG = LogFactory.Create("HandshakeDatabaseTransferCompleteListener", LogFactory.CreateType);
			}
			#endregion
		}

		public IMessageFilter Filter()
		{
            return new BasicMessageFilter().addMessageType(MessageType.DatabaseTransferComplete);			
		}
		
		public void OnMessage(XmlEventMessage message)
		{
            // LOG is created in the constructor, so this listener must be built before it receives
            // messages.
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("message received " + message);
            }
			if (null != message && null != message.Message)
			{
				// Success is published only on this message, so a caller waiting on the handshake
				// is released once the endpoint database is loaded.
				mHandshake.Publish(true, 1000);
			}
			else
			{
				mSession.ErrorController.OnError(CApiErrorListener.SEND_ERROR, "DatabaseTransferComplete did not exsist!", new ServiceException("DatabaseTransferComplete did not exsist!"));
				mHandshake.Publish(false, 1000);
			}
			// One-shot: removed whatever the outcome, so a later transfer message does not publish
			// again.
			mSession.removeListener(this);
		}

		public void Shutdown(string reason)
		{

		}
	}
}
