/*
 * Stores an incoming endpoint definition by passing it to the endpoint database worker's
 * updateEndpoint.
 */
using System;

using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl {
	public class DefineEndpointMessageDao : IMessageDao {
		private readonly IDatabase mDatabase;

		internal DefineEndpointMessageDao(IDatabase database) {
			mDatabase = database;
		}

		public void execute(IMessage message) {
			// A message of any other type raises a DaoException, and nothing is stored.
			if (!(message is DefineEndpoint)) {
				throw new DaoException("Invalid message parameter: not a DefineEndpoint", new ArgumentException("message", "Parameter must be an instance of DefineEndpoint."));
			}

			mDatabase.getEndpointDatabaseWorker().updateEndpoint((DefineEndpoint)message);
		}
	}
}
