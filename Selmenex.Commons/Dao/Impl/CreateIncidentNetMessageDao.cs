/*
 * Stores an incoming incident-net creation message as an incident by passing it to the incident
 * database worker's updateIncident.
 */
using System;

using Selmenex.Commons.Data;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl {
	public class CreateIncidentNetMessageDao : IMessageDao{
		private readonly IDatabase mDatabase;

		internal CreateIncidentNetMessageDao(IDatabase database) {
			mDatabase = database;
		}

		public void execute(IMessage message) {
			// Any message that is not a CreateIncidentNet is rejected with a DaoException before
			// anything is written.
			if (!(message is CreateIncidentNet)) {
				throw new DaoException("message must be a CreateIncidentNet", new ArgumentException("message", "This IMessage passed in must also be derived from CreateIncidentNet."));
			}

			mDatabase.getIncidentDatabaseWorker().updateIncident((Incident)message);
		}
	}
}
