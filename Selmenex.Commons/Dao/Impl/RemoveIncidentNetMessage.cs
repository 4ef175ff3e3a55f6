/*
 * Accepts only a RemoveIncidentNet and passes it, as an Incident, to the incident worker's
 * deleteIncident.
 */
using System;

using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class RemoveIncidentNetMessage : IMessageDao
    {
        private IDatabase mDatabase;

        internal RemoveIncidentNetMessage(IDatabase database)
        {
            mDatabase = database;
        }

        public void execute(IMessage message)
        {
            // Other types and null raise DaoException before any worker is created.
            if (!(message is RemoveIncidentNet))
            {
                throw new DaoException("parameter is not a RemoveIncidentNet",
                    new ArgumentException("message", "The message parameter must be a RemoveIncidentNet"));
            }

            mDatabase.getIncidentDatabaseWorker().deleteIncident((Incident) message);
        }
    }
}
