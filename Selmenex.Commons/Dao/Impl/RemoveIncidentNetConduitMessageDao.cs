/*
 * Accepts only a RemoveIncidentNetConduit and passes it to the incident worker's
 * deleteIncidentNetConduit.
 */
using System;

using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class RemoveIncidentNetConduitMessageDao : IMessageDao
    {
        private IDatabase mDatabase;

        internal RemoveIncidentNetConduitMessageDao(IDatabase database)
        {
            mDatabase = database;
        }

        public void execute(IMessage message)
        {
            // Anything else, null included, raises DaoException and leaves the database untouched.
            if (!(message is RemoveIncidentNetConduit))
            {
                throw new DaoException("message is not a RemoveIncidentNetConduit",
                    new ArgumentException("message", "message parameter must be a RemoveIncidentNetConduit"));
            }

            mDatabase.getIncidentDatabaseWorker().deleteIncidentNetConduit((RemoveIncidentNetConduit) message);
        }
    }
}
