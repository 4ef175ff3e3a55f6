/*
 * Reacts to Disconnect messages, since its filter admits only MessageType.Disconnect. OnMessage
 * traces the message, hands a ClientDisconnect with the server's cause to the session's
 * broadcastMessage, then calls disconnectShutdown with the same cause. The session must also
 * implement IInternalSession, or the constructor's cast throws InvalidCastException; a null
 * session makes OnMessage do nothing.
 */
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using System.Diagnostics;

namespace Selmenex.Commons.Session
{
	/// <summary>
	/// Disconnect listener called on any server/CS disconnect message.
	/// </summary>
	public class DisconnectListener : IXmlMessageEventListener
    {
        private IInternalSession mSession;

		internal DisconnectListener(IEPSession session)
		{
            mSession = (IInternalSession)session;
		}

	    public IMessageFilter Filter()
	    {
		    return new BasicMessageFilter().
                addMessageType(MessageType.Disconnect);
	    }

	    public void OnMessage(XmlEventMessage message)
	    {
            if (mSession != null)
            {
                if (message?.Message != null)
                {
                    Disconnect Disconnect = (Disconnect)message.Message;
                    Trace.WriteLine("You have been disconnected: " + Disconnect);
                    // A missing cause is passed on as an empty string, so both calls below always
                    // get a non-null text.
                    string cause = Disconnect?.Cause ?? string.Empty;
                    mSession.broadcastMessage(new ClientDisconnect(cause));
                    mSession?.disconnectShutdown(cause);
                }
            }
	    }

	    public void Shutdown(string reason)
	    {
	    }
    }
}
