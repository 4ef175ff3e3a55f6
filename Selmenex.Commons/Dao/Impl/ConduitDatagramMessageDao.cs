/*
 * Applies a received conduit datagram to the incident store. A datagram whose conduit equals
 * "textmsg" in any letter case becomes a text message: it gets the sending endpoint's agency and
 * name, is saved, and is then broadcast on the session. Any other datagram that carries a file
 * object becomes an incident file record, which is saved or deleted according to the object's
 * message type. The database and session given to the constructor serve every call.
 */
using System;
using Selmenex.Commons.Data;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Dao.Impl {
	public class ConduitDatagramMessageDao : IMessageDao {
		private readonly IDatabase mDatabase;
		private readonly IInternalSession mSession;

		/// <summary>
		/// The session must be non-null and must implement IInternalSession, or the cast throws
		/// InvalidCastException. The database is not checked here.
		/// </summary>
		internal ConduitDatagramMessageDao(IDatabase database, IEPSession session) {
			if (session == null) {
				throw new DaoException("session is null", new ArgumentNullException("session", "The session parameter may not be null"));
			}

			mDatabase = database;
			mSession = (IInternalSession)session;
		}

		public void execute(IMessage message) {
			IIncidentDatabaseWorker incidentWorker = mDatabase.getIncidentDatabaseWorker();
			// The message must be a ConduitDatagram; any other IMessage throws
			// InvalidCastException here.
			ConduitDatagram conduitDatagram = (ConduitDatagram)message;

			if ("textmsg".Equals(conduitDatagram.Conduit, StringComparison.OrdinalIgnoreCase)) {
				TextMessage textMessage = new TextMessage();
				textMessage.Message = conduitDatagram.Datagram;
				textMessage.SourceEndpointId = conduitDatagram.SourceEndpointId;
				textMessage.IncidentNetId = conduitDatagram.IncidentNetId;

				// An unknown source endpoint leaves agency and name as empty strings rather than
				// null.
				Endpoint endpoint = mDatabase.getEndpointDatabaseWorker().findEndpoint(conduitDatagram.SourceEndpointId);
				if(endpoint == null) {
					textMessage.SourceAgency = string.Empty;
					textMessage.SourceEndpointName = string.Empty;
				} else {
					textMessage.SourceAgency = endpoint.Agency;
					textMessage.SourceEndpointName = endpoint.Name;
				}

				// Saving comes first, so if updateTextMessage throws, nothing is broadcast.
				incidentWorker.updateTextMessage(textMessage);
				mSession.broadcastMessage(new ProducedTextMessage(textMessage));

			} else if (conduitDatagram.Object != null) {
				switch (conduitDatagram.Object.getMessageType()) {
					// Cancel messages are recognised but change nothing. Message types not listed
					// here are ignored as well.
					case MessageType.FileCancelDownloadResponse:
					case MessageType.FileCancelDownloadRequest:
						break;
					case MessageType.FileAvailableNotification:
						incidentWorker.updateIncidentFile(createIncidentFile(conduitDatagram));
						break;
					case MessageType.FileUnavailableNotification:
						incidentWorker.deleteIncidentFile(createIncidentFile(conduitDatagram));
						break;
					case MessageType.FileDownloadResponse:
						incidentWorker.updateIncidentFile(createIncidentFile(conduitDatagram));
						break;
				}
			}
		}

		/// <summary>
		/// Copies the datagram's file object into a new IncidentFile keyed by its Identifier. State
		/// is set to AVAILABLE only when no stored file has that Identifier; for a file already
		/// stored, State keeps IncidentFile's default.
		/// </summary>
		private IncidentFile createIncidentFile(ConduitDatagram conduitDatagram) {
			BaseFile datagramFile = conduitDatagram.Object;

			IncidentFile dbFile = mDatabase.getIncidentDatabaseWorker().findIncidentFile(datagramFile.Identifier);
			IncidentFile incidentFile = new IncidentFile();
			incidentFile.SourceEndpointId = conduitDatagram.SourceEndpointId;
			incidentFile.IncidentId = conduitDatagram.IncidentNetId;
			incidentFile.Identifier = datagramFile.Identifier;
			incidentFile.Title = datagramFile.Title;
			incidentFile.Progress = datagramFile.Progress;
			incidentFile.Timestamp = datagramFile.Timestamp;
			incidentFile.Location = datagramFile.Location;
			incidentFile.DownloadState = datagramFile.DownloadState;
			incidentFile.Status = datagramFile.Status;
			incidentFile.Size = datagramFile.Size;
			incidentFile.Description = datagramFile.Description;
			incidentFile.Destination = datagramFile.Destination;
			if (dbFile == null)
				incidentFile.State = IncidentFile.EState.AVAILABLE;
			return incidentFile;
		}

	}
}
