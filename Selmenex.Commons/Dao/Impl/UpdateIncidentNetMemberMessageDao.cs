/*
 * Accepts only an UpdateIncidentNetMember and hands it to the incident worker's
 * updateIncidentMember.
 */
using System;

using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class UpdateIncidentNetMemberMessageDao : IMessageDao
    {
        private IDatabase mDatabase;

        internal UpdateIncidentNetMemberMessageDao(IDatabase database)
        {
            mDatabase = database;
        }

        public void execute(IMessage message)
        {
            if (!(message is UpdateIncidentNetMember))
            {
                throw new DaoException("Invalid parameter: message",
                    new ArgumentException("message", "message parameter must be an UpdateIncidentNetMember"));
            }

            // The message is passed as an IncidentMember, which is the type updateIncidentMember
            // takes.
            mDatabase.getIncidentDatabaseWorker().updateIncidentMember((IncidentMember) message);
        }
    }
}
