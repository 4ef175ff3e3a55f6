/*
 * Receives session-wide events: SIP address and conduit-association messages, user messages,
 * invitations with their missed and cancelled forms, disconnection with a reason and suggested
 * text, reconnecting and reconnected, and SessionStatus changes.
 */
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Listeners {
  public interface ISessionListener {
    void OnSipAddrReceived(SipAddrReceived message);
    void OnConduitControlAssociation(ConduitControlAssociationStatus conduit);

    void OnUserMessage(UserMessage message);
    void OnInvite(Invitation invitation);
    void OnMissedInvite(string incidentId);
    void OnCanceledInvite(string incidentId);
    void OnDisconnect(DisconnectReason reason, string suggestedMessage);
    void OnReconnecting();
    void OnReconnected();

    void OnStatusChange(SessionStatus status);
  }
}
