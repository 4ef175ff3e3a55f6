/*
 * Builds the media messages for one incident and sends them through the session: text messages go
 * out as URL-encoded datagrams on the "textmsg" conduit, transmit and receive switching uses
 * ConduitFlowStatus on a named conduit, and audio selection associates or disassociates the
 * ExternalPTT control. Send failures become IncidentException with NO_CONNECTION.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session
{
    /// <summary>
    /// Created by IncidentInstanceImpl with the same session and incident id it uses.
    /// </summary>
    class IncidentInstanceMediaManagement
    {

        private IInternalSession mSession;
        private string mIncidentNetId;

        public IncidentInstanceMediaManagement(IEPSession session, string incidentNetId) {
            mSession = (IInternalSession)session;
            mIncidentNetId = incidentNetId;
        }

        /// <summary>
        /// Stores the plain text in the incident database first, then sends the encoded copy, so a
        /// failed send still leaves the stored record. The returned TextMessage is the stored one;
        /// IncidentInstanceImpl.sendTextMessage does not pass it on.
        /// </summary>
        public TextMessage sendTextMessage(string message) {

            TextMessage textMessage = null;
            try {
                
                ConduitDatagram conduitDatagram = new ConduitDatagram {
                    Datagram = message,
                    Conduit = "textmsg",
                    SourceEndpointId = mSession.SessionData.EndpointId,
                    IncidentNetId = mIncidentNetId
                };
                textMessage = new TextMessage {
                    SourceEndpointId = mSession.SessionData.EndpointId,
                    IncidentNetId = mIncidentNetId,
                    Message = message,
                    SourceAgency = mSession.SessionData.Agency,
                    SourceEndpointName = mSession.SessionData.Name
                };
                mSession.Database.getIncidentDatabaseWorker().updateTextMessage(textMessage);
                // WebUtility.UrlEncode turns "hi & bye" into "hi+%26+bye", so the datagram carries
                // only URL-safe characters while the stored record keeps the original text.
                var encodedMessage = System.Net.WebUtility.UrlEncode(message);
                conduitDatagram.Datagram = encodedMessage;
                mSession.sendMessage(conduitDatagram);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send text message to: " + mIncidentNetId, e, 
                        IncidentException.EType.NO_CONNECTION);
            }
            return textMessage;
        }

        /// <summary>
        /// TxEnable switches our transmission on the named conduit; type is "radio" or "icom" as
        /// passed by IncidentInstanceImpl.
        /// </summary>
        public void audioTransmission(bool enabled, string type) {
            try {
                var conduitFlowStatus = new ConduitFlowStatus();
                conduitFlowStatus.EndpointId = mSession.SessionData.EndpointId;
                conduitFlowStatus.IncidentNetId = mIncidentNetId;
                conduitFlowStatus.TxEnable = enabled;
                conduitFlowStatus.Conduit = type;
                mSession.sendMessage(conduitFlowStatus);
            } catch (ServiceException e) {
                throw new IncidentException(string.Format("Coudn't send {0} audio to {1}.", type, mIncidentNetId),
                        e, IncidentException.EType.NO_CONNECTION);
            }
        }

        /// <summary>
        /// Only ICOM and RADIO are accepted; any other AudioType throws INVALID_DATA before a
        /// message is built.
        /// </summary>
        public void audioSelect(AudioType type, bool selected) {
            string str;
            if (AudioType.ICOM == type) {
                str = "icom";
            } else if (AudioType.RADIO == type) {
                str = "radio";
            } else {
                throw new IncidentException("Unknown audio type: " + type + " for audioSelect",
                        IncidentException.EType.INVALID_DATA);
            }
            IEpswMarshallable command;
            // Selecting associates ExternalPTT with the conduit, deselecting disassociates it.
            if (selected) {
                command = new ConduitAssociateControl {
                    Conduit = str,
                    IncidentNetId = mIncidentNetId,
                    Control = "ExternalPTT"
                };
            } else {
                command = new ConduitDisassociateControl {
                    Conduit = str,
                    IncidentNetId = mIncidentNetId,
                    Control = "ExternalPTT"
                };
            }

            try {
                mSession.sendMessage(command);
            } catch (ServiceException e) {
                throw new IncidentException("Unable to send audioSelect message to EPSW", e,
                        IncidentException.EType.NO_CONNECTION);
            }

        }

        /// <summary>
        /// Reception is the inverse of mute: mute true sends RxEnable false, mute false sends
        /// RxEnable true.
        /// </summary>
        public void muteAudio(bool mute, string type) {
            try {
                var conduitFlowStatus = new ConduitFlowStatus();
                conduitFlowStatus.EndpointId = mSession.SessionData.EndpointId;
                conduitFlowStatus.IncidentNetId = mIncidentNetId;
                conduitFlowStatus.Conduit = type;
                conduitFlowStatus.RxEnable = !mute;
                mSession.sendMessage(conduitFlowStatus);
            } catch (ServiceException e) {
                throw new IncidentException(string.Format("Unable to mute ({0}) {1} for {2}.", mute, type, mIncidentNetId), e,
                        IncidentException.EType.NO_CONNECTION);
            }
        }
    }
}
