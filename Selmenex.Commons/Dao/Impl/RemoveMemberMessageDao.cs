/*
 * Deletes an incident member from a RemoveIncidentMember message. Unlike
 * RemoveIncidentMemberMessageDao, it does no lookup and sends no broadcast, so it needs no
 * session.
 */
using System;

using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class RemoveMemberMessageDao : IMessageDao
    {
        private IDatabase mDatabase;

        internal RemoveMemberMessageDao(IDatabase database)
        {
            mDatabase = database;
        }

        public void execute(IMessage message)
        {
            if (!(message is RemoveIncidentMember))
            {
                throw new DaoException("message is not a RemoveIncidentMember",
                    new ArgumentException("Message parameter must be a RemoveIncidentMember"));
            }

            mDatabase.getIncidentDatabaseWorker().deleteIncidentMember((RemoveIncidentMember) message);
        }
    }
}
