/*
 * Serves endpoint and agency queries against the session's in-memory database, and forwards
 * endpoint callback registration to the session. Each query method asks the database's endpoint
 * worker and rethrows a caught failure as an EndpointException with code 6, so callers see one
 * exception type. Most queries first call validateSession, which throws code 1 when the session or
 * its database is gone. EPSWSession hands out a fresh instance only while connected, but an
 * instance can outlive that state.
 */
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using System.Collections.Generic;

namespace Selmenex.Commons.Session
{
    public class EndpointManagerImpl : IEndpointManager
    {
        private IInternalSession mSession;

        /// <summary>
        /// A null session passes the cast and is caught later by validateSession; a session not
        /// implementing IInternalSession fails here with an InvalidCastException.
        /// </summary>
        public EndpointManagerImpl(IEPSession session)
        {
            this.mSession = (IInternalSession)session;
        }

        public List<Endpoint> getAllEndpoints(EndpointFilter filter = null, EndpointOrderBy orderBy = null)
        {
            // The session's cleanup sets Database to null, so after shutdown this throws before
            // any query runs.
            validateSession();
            try
            {
                return mSession.Database.getEndpointDatabaseWorker().findAllEndpoints(filter, orderBy);
            }
            catch (ServiceException e)
            {
                // Code 6 marks a failed query, unlike code 1 in validateSession, which marks an
                // unusable session.
                throw new EndpointException("Unable to get all Endpoints", e, 6);
            }
        }

		public Endpoint getEndpointById(string endpointId)
		{
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().findEndpoint(endpointId);
			}
			catch (ServiceException e)
			{
				throw new EndpointException("Unable to get endpoint for " + endpointId, e, 6);
			}
		}

		public List<INavigationNode> getAllAgencies(EndpointFilter filter = null, EndpointOrderBy orderBy = null)
        {
            validateSession();
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().findAllAgencies(filter, orderBy);
			}
			catch (ServiceException e)
			{
				throw new EndpointException("Unable to get all Agencies", e, 6);
			}
		}

		public List<Endpoint> getAllEndpointsByType(Endpoint.EType type, EndpointFilter filter = null, EndpointOrderBy orderBy = null)
        {
            validateSession();
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().findEndpointsByType(type, filter, orderBy);
			}
			catch (ServiceException e)
			{
				throw new EndpointException("Unable to get endpoints with type: " + type, e, 6);
			}
		}

		public List<INavigationNode> getAllAgenciesWithType(Endpoint.EType type, EndpointFilter filter = null, EndpointOrderBy orderBy = null)
		{
			validateSession();
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().findAllAgenciesWithType(type, filter, orderBy);
			}
			catch (ServiceException e)
			{
				throw new EndpointException("Unable to get all agencies with type: " + type, e, 6);
			}
		}

		public List<Endpoint> getEndpointsInAgency(string agencyName, EndpointFilter filter = null, EndpointOrderBy orderBy = null)
		{
			validateSession();
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().findEndpointsByAgency(agencyName, filter, orderBy);
			}
			catch (ServiceException e)
			{
				throw new EndpointException("Unable to get endpoints with agency: " + agencyName, e, 6);
			}
		}

		public List<Endpoint> getEndpointsInAgencyWithType(string agencyName, Endpoint.EType type, EndpointFilter filter = null, EndpointOrderBy orderBy = null)
		{
			validateSession();
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().findEndpointsByAgencyAndType(agencyName, type, filter, orderBy);
			}
			catch (ServiceException e)
			{
				throw new EndpointException("Unable to get endpoints with agency: " + agencyName + " and type: " + type, e, 6);
			}
		}

		public List<INavigationNode> advancedSearchAgencies(List<string> textSearch, List<string> iconId, EndpointOrderBy orderBy = null)
		{
			// Only DaoException is wrapped here; any other exception reaches the caller unchanged.
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().advancedSearchAgencies(textSearch, iconId, orderBy);
			}
			catch (DaoException e)
			{
				throw new EndpointException("Unable to complete advancedSearchAgencies", e, 6);
			}
		}

		public List<Endpoint> advancedSearchEndpointsInAgency(string agencyName, List<string> iconId, EndpointOrderBy orderBy = null)
		{
			try
			{
				return mSession.Database.getEndpointDatabaseWorker().advancedSearchEndpointsInAgency(agencyName, iconId, orderBy);
			}
			catch (DaoException e)
			{
				throw new EndpointException("Unable to complete advancedSearchEndpointInAgencies", e, 6);
			}
		}

		/// <summary>
		/// The session creates and registers its single EndpointMessageListener on the first add,
		/// so later calls only add callbacks to it.
		/// </summary>
		public void addEndpointCallback(IEndpointListener callback)
        {
            mSession.addEndpointCallback(callback);
        }

        /// <summary>
        /// If no callback was ever added, the session has no listener and this does nothing.
        /// </summary>
        public void removeEndpointCallback(IEndpointListener callback)
        {
            mSession.removeEndpointCallback(callback);
        }

        /// <summary>
        /// Checks only for nulls, not SessionStatus, so a session that is disconnected but not yet
        /// cleaned up still passes.
        /// </summary>
        private void validateSession()
        {
            if (this.mSession == null || this.mSession.Database == null)
            {
                throw new EndpointException("not a valid session", 1);
            }
        }
    }
}
