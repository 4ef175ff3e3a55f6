/*
 * Chooses the DAO that persists one kind of incoming message. createMessageDao switches on
 * MessageType and returns a new DAO on each call. Every DAO gets the shared database, and four
 * message types also get the session: endpoint removal, endpoint update, incident member removal
 * and conduit datagrams. A type with no case gets a PassThroughMessageDao, which accepts the
 * message and stores nothing.
 */
using System;
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Dao.Impl
{
    public class MessageFactoryDaoImpl : IMessageFactoryDao
    {
        private IDatabase mDatabase;
        private IEPSession mSession;

        /// <summary>
        /// database must be non-null or a DaoException wrapping an ArgumentException is thrown.
        /// session is not checked here, but the RemoveEndpoint, UpdateEndpoint and
        /// RemoveIncidentNetMember DAOs reject a null one when created.
        /// </summary>
        public MessageFactoryDaoImpl(IDatabase database, IEPSession session)
        {
            if (database == null)
            {
                throw new DaoException("database is null",
                    new ArgumentException("database", "The database parameter may not be null."));
            }

            mDatabase = database;
            mSession = session;
        }

        public IMessageDao createMessageDao(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.DefineEndpoint:
                    return new DefineEndpointMessageDao(mDatabase);

                case MessageType.RemoveEndpoint:
                    return new RemoveEndpointMessageDao(mDatabase, mSession);

                case MessageType.UpdateEndpoint:
                    return new UpdateEndpointMessageDao(mDatabase, mSession);

                case MessageType.CreateIncidentNet:
                    return new CreateIncidentNetMessageDao(mDatabase);

                case MessageType.DefineIncidentNet:
                    return new DefineIncidentNetMessageDao(mDatabase);

                case MessageType.RemoveIncidentNet:
                    return new RemoveIncidentNetMessage(mDatabase);

                case MessageType.RemoveIncidentNetMember:
                    return new RemoveIncidentMemberMessageDao(mDatabase, mSession);

                // RemoveMember gets a DAO that also expects a RemoveIncidentMember, but it only
                // deletes and broadcasts nothing.
                case MessageType.RemoveMember:
                    return new RemoveMemberMessageDao(mDatabase);

                case MessageType.UpdateIncidentNetMember:
                    return new UpdateIncidentNetMemberMessageDao(mDatabase);

                case MessageType.ConduitDatagram:
                    return new ConduitDatagramMessageDao(mDatabase, mSession);

                case MessageType.UpdateIncidentNetConduit:
                    return new UpdateIncidentNetConduitMessageDao(mDatabase);

                case MessageType.RemoveIncidentNetConduit:
                    return new RemoveIncidentNetConduitMessageDao(mDatabase);

                default:
                    return new PassThroughMessageDao();
            }
        }
    }
}
