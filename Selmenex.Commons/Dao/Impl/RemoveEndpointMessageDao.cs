/*
 * Deletes the endpoint named by a RemoveEndpoint message, then broadcasts its removal through the
 * session.
 */
using System;

using Selmenex.Commons.Data;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Dao.Impl
{
    public class RemoveEndpointMessageDao : IMessageDao
    {
        private IDatabase mDatabase;
        private IInternalSession mSession;

        internal RemoveEndpointMessageDao(IDatabase database, IEPSession session)
        {
            if (session == null)
            {
                throw new DaoException("session is null",
                    new ArgumentNullException("session", "session parameter may not be null"));
            }

            mDatabase = database;
            // The cast throws InvalidCastException if the session is not an IInternalSession,
            // which broadcastMessage needs.
            mSession = (IInternalSession)session;
        }

        public void execute(IMessage message)
        {
            if (!(message is RemoveEndpoint))
            {
                throw new DaoException("RemoveEndpoint message required",
                    new ArgumentException("message", "The message parameter must be a RemoveEndpoint."));
            }

            // The lookup must come before the delete, because afterwards the endpoint can no
            // longer be found. The saved record feeds the broadcast, which is skipped when nothing
            // matched the id.
            Endpoint endpoint = mDatabase.getEndpointDatabaseWorker().findEndpoint((message as RemoveEndpoint).EndpointId);
	        mDatabase.getEndpointDatabaseWorker().deleteEndpoint((RemoveEndpoint) message);
	        if (endpoint != null)
            {
                mSession.broadcastMessage(new ProducedRemoveEndpoint(endpoint));
            }
        }
    }
}
