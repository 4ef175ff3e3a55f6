/*
 * Checks that the message is a DefineIncidentNet and passes it, as an Incident, to the incident
 * worker's updateIncident. The stored incident net is replaced by the defined one.
 */
using System;

using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class DefineIncidentNetMessageDao : IMessageDao
    {
        private IDatabase mDatabase;

        internal DefineIncidentNetMessageDao(IDatabase database)
        {
            mDatabase = database;
        }

        public void execute(IMessage message)
        {
            // Any other type, and null, fails this test and raises DaoException before the
            // database is touched.
            if (!(message is DefineIncidentNet))
            {
                throw new DaoException("Invalid message parameter: not a DefineIncidentNet",
                    new ArgumentException("message", "Parameter must be an instance of DefineIncidentNet."));
            }

            mDatabase.getIncidentDatabaseWorker().updateIncident((Incident) message);
        }
    }
}
