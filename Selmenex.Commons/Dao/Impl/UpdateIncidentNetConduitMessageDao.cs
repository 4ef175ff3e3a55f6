/*
 * Accepts only an UpdateIncidentNetConduit and passes it to the incident worker's
 * updateIncidentNetConduit. Other types and null raise DaoException first.
 */
using System;

using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class UpdateIncidentNetConduitMessageDao : IMessageDao
    {
        private IDatabase mDatabase;

        internal UpdateIncidentNetConduitMessageDao(IDatabase database)
        {
            mDatabase = database;
        }

        public void execute(IMessage message)
        {
            if (!(message is UpdateIncidentNetConduit))
            {
                throw new DaoException("Invalid message parameter",
                    new ArgumentException("message", "The message parameter must be an UpdateIncidentNetConduit"));
            }

            mDatabase.getIncidentDatabaseWorker().updateIncidentNetConduit((UpdateIncidentNetConduit) message);
        }
    
    }
}
