/*
 * Deletes an incident member named by a RemoveIncidentMember message and broadcasts the removal
 * through the session. The constructor rejects a null session and requires it to be an
 * IInternalSession.
 */
using System;

using Selmenex.Commons.Data;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Dao.Impl
{
    public class RemoveIncidentMemberMessageDao : IMessageDao
    {
        private IDatabase mDatabase;
        private IInternalSession mSession;

        internal RemoveIncidentMemberMessageDao(IDatabase database, IEPSession session)
        {
            if (session == null)
            {
                throw new DaoException("session is null",
                    new ArgumentNullException("session", "The session parameter may not be null"));
            }

            mDatabase = database;
            mSession = (IInternalSession)session;
        }

        public void execute(IMessage message)
        {
            if (!(message is RemoveIncidentMember))
            {
                throw new DaoException("message is wrong type",
                    new ArgumentException("message",
                        "The message parameter must be of type RemoveIncidentMember"));
            }

            RemoveIncidentMember removeMember = (RemoveIncidentMember)message;
            // The member is read before deletion, by endpoint id and incident net id, so the
            // broadcast can carry the removed record. If no member matched, the delete still runs
            // but no message is sent.
            IncidentMember member = mDatabase.getIncidentDatabaseWorker().findIncidentMember(removeMember.EndpointId, removeMember.IncidentNetId);
            mDatabase.getIncidentDatabaseWorker().deleteIncidentMember((RemoveIncidentMember)message);
            if (member != null)
            {
                mSession.broadcastMessage(new ProducedRemoveIncidentMember(member));
            }

        }
    }
}
