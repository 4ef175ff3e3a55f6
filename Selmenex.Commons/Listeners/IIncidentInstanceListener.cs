/*
 * Receives the events of one incident: text messages, file and video availability, audio received
 * or transmitted by AudioType, member updates and removals, deletion of the incident, and requests
 * for an external channel. Going unavailable passes only an identifier or name string, while the
 * availability callbacks pass the full IncidentFile or conduit. Received audio names the Endpoint,
 * but transmitting audio carries only the type.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;
using System.Collections.Generic;

namespace Selmenex.Commons.Listeners {
  public interface IIncidentInstanceListener {
    void OnNewTextMessage(TextMessage textMessage);
    void OnFileAvailable(IncidentFile file);
    void OnFileUnavailable(string identifier);
    void OnFileUpdate(IncidentFile file);
    void OnVideoAvailable(UpdateIncidentNetConduit conduit);
    void OnVideoUnavailable(string name);

    void OnAudioReceived(Endpoint endpoint, AudioType type);
    void OnAudioReceivedStopped(Endpoint endpoint, AudioType type);
    void OnAudioTransmitting(AudioType type);
    void OnAudioTransmittingStopped(AudioType type);

    void OnUpdateMember(IncidentMember member);
    void OnRemoveMember(IncidentMember member);

    void OnIncidentDeleted();
    void OnRequestExternalChannel(Endpoint endpoint, List<ChannelSelection> channels);
  }
}
