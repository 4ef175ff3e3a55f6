/*
 * Applies an UpdateEndpoint message to the stored endpoint and then broadcasts the result through
 * the session. The constructor rejects a null session.
 */
using System;

using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Dao.Impl
{
    public class UpdateEndpointMessageDao : IMessageDao
    {
        private IDatabase mDatabase;
        private IInternalSession mSession;

        internal UpdateEndpointMessageDao(IDatabase database, IEPSession session)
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
            if (!(message is UpdateEndpoint))
            {
                throw new DaoException("message is not an UpdateEndpoint",
                    new ArgumentException("message", "The message parameter must be an UpdateEndpoint"));
            }

            UpdateEndpoint ep = (UpdateEndpoint)message;
            // The update runs before the lookup, so the broadcast carries the stored endpoint as
            // it is after the change.
            mDatabase.getEndpointDatabaseWorker().updateEndpoint(ep);
            var endpoint = mDatabase.getEndpointDatabaseWorker().findEndpoint(ep.EndpointId);
            // If the endpoint id matches no stored endpoint after the update, nothing is
            // broadcast.
            if (endpoint != null)
            {
                mSession.broadcastMessage(new ProducedUpdateEndpoint(endpoint));
            }
        }


    }
}
