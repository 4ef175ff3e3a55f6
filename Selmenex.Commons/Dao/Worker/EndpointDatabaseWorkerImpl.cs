/*
 * Reads and writes endpoint rows in a SQL table named endpoints through the IDatabase given to the
 * constructor, and also lists distinct agencies as navigation nodes. GetTableClasses only supplies
 * the CREATE TABLE text for a caller to run. Each other query method opens its own connection,
 * builds a prepared statement or command, binds values in the order their ? placeholders appear,
 * and disposes the connection and reader through using blocks. Filter and order text comes from
 * helpers inherited from BaseDatabaseWorker and is appended after the base query, so the base
 * query's own values are bound before any filter value. Failures inside each query are rethrown as
 * DaoException with the original error as the inner exception.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Data;
using Selmenex.Commons.Dao.Worker.Prep;

namespace Selmenex.Commons.Dao.Worker
{
    /// <summary>
    /// The only instance state is the database handle, so no query result or statement carries over
    /// from one call to the next.
    /// </summary>
    public class EndpointDatabaseWorkerImpl : BaseDatabaseWorker, IEndpointDatabaseWorker
    {
        /// <summary>
        /// Set once in the constructor and never replaced; every method that touches the table gets
        /// its connection from db.GetNewConnection.
        /// </summary>
        private IDatabase db;

        public EndpointDatabaseWorkerImpl(IDatabase database)
        {
            // A null database fails at construction with ArgumentNullException, so later methods
            // use db without checking it.
            if (database == null)
            {
                throw new ArgumentNullException("database", "The IDatabase parameter may not be null.");
            }

            this.db = database;
        }

        /// <summary>
        /// Appends the table definition to the caller's list rather than executing it, so whoever
        /// collects the statements decides when they run. In SQLite terms, IF NOT EXISTS makes a
        /// repeat run do nothing, ON CONFLICT ROLLBACK on the endpointId primary key rolls back the
        /// transaction when a second row with the same id is inserted, and WITHOUT ROWID stores
        /// rows keyed by that primary key, which such tables must declare.
        /// </summary>
        public void GetTableClasses(List<string> sqlStatements)
        {
            sqlStatements.Add("create table if not exists endpoints(endpointId VARCHAR(1000) PRIMARY KEY ON CONFLICT ROLLBACK," +
                                                                     "endpoint_name VARCHAR(1000), " +
                                                                     "agency VARCHAR(1000), " +
                                                                     "status VARCHAR(1000), " +
                                                                     "iconIndex VARCHAR(1000), " +
                                                                     "secured BOOLEAN NULL," +
                                                                     "controllable BOOLEAN NULL," +
                                                                     "type VARCHAR(1000), " +
                                                                     "capability VARCHAR(1000), " +
                                                                     "group_id VARCHAR(1000), " +
                                                                     "group_name VARCHAR(1000), " +
                                                                     "location VARCHAR(1000), " +
                                                                     "do_not_disturb BOOLEAN NULL," +
                                                                     "talkgroup_enabled VARCHAR(1000), " +
                                                                     "comm_name_list VARCHAR(1000)) WITHOUT ROWID;");

        }

        /// <summary>
        /// Hands the endpoints table name to db.dropTable; nothing in this class recreates the
        /// table, whose only definition is the text GetTableClasses supplies.
        /// </summary>
        public void cleanUpEndpointTables()
        {
            db.dropTable("endpoints");

        }

        /// <summary>
        /// Find Endpoints by Agency string
        /// </summary>
        /// <param name="agency"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<Endpoint> findEndpointsByAgency(string agency, EndpointFilter filter, EndpointOrderBy orderBy)
        {
            List<Endpoint> endpoints = new List<Endpoint>();

            string constraints = "";
            // A null filter, or one with no entries, adds no constraint text; otherwise the
            // criteria are joined to the agency query with AND. The same test is repeated before
            // binding, so the filter placeholders and their values appear or vanish together.
            if ((filter != null) && (filter.getFilters().Count > 0))
            {
                constraints = AND + buildSearchCriteria(filter.getFilters());
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // The SQL is the agency query, then the filter text, then the order clause,
                    // and values have to be bound in that same order.
                    PreparedStatement statement = new PreparedStatement(con, CEndpointDatabaseWorker.HSQL_STATEMENT_FIND_BY_AGENCY + constraints + buildOrderCriteria(orderBy));
                    // The agency is bound first because its placeholder belongs to the base query
                    // that comes before the appended filter text.
                    statement.AddParameter(agency);
                    if ((filter != null) && (filter.getFilters().Count > 0))
                    {
                        fillSearchCriteria(filter.getFilters(), statement);
                    }

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        // Each pass builds an Endpoint from the reader's current row, so the list
                        // keeps the row order the query produced.
                        foreach (object row in set)
                        {
                            endpoints.Add(new Endpoint(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                // Any failure, including one from opening the connection or building an Endpoint,
                // surfaces as DaoException naming the agency; a null agency appears as an empty
                // string in the message.
                throw new DaoException("Couldn't find Endpoints with agency: " + agency, se);
            }

            return endpoints;
        }

        /// <summary>
        /// Find Endpoints by Type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<Endpoint> findEndpointsByType(Endpoint.EType type, EndpointFilter filter, EndpointOrderBy orderBy)
        {
            List<Endpoint> endpoints = new List<Endpoint>();

            string constraints = "";
            // The filter is handled as in the agency search: AND joins the criteria to the type
            // query, and they are bound after the type value.
            if ((filter != null) && (filter.getFilters().Count > 0))
            {
                constraints = AND + buildSearchCriteria(filter.getFilters());
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement statement = new PreparedStatement(con, CEndpointDatabaseWorker.HSQL_STATEMENT_FIND_BY_TYPE + constraints + buildOrderCriteria(orderBy));
                    // The type column is text, so the enum is bound by the name ToString gives it,
                    // the same form every type query in this class uses.
                    statement.AddParameter(type.ToString());
                    if ((filter != null) && (filter.getFilters().Count > 0))
                    {
                        fillSearchCriteria(filter.getFilters(), statement);
                    }

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        foreach (object row in set)
                        {
                            endpoints.Add(new Endpoint(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Couldn't find Endpoints with type: " + type, se);
            }

            return endpoints;
        }

        /// <summary>
        /// Find Endpoints by Agency and Type
        /// </summary>
        /// <param name="agency"></param>
        /// <param name="type"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<Endpoint> findEndpointsByAgencyAndType(string agency, Endpoint.EType type, EndpointFilter filter, EndpointOrderBy orderBy)
        {
            List<Endpoint> endpoints = new List<Endpoint>();

            string constraints = "";
            if ((filter != null) && (filter.getFilters().Count > 0))
            {
                constraints = AND + buildSearchCriteria(filter.getFilters());
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement statement = new PreparedStatement(con, CEndpointDatabaseWorker.HSQL_STATEMENT_FIND_BY_AGENCY_AND_TYPE + constraints + buildOrderCriteria(orderBy));
                    // Agency is bound before type, so the combined query must place its agency
                    // placeholder ahead of its type placeholder, with both ahead of the filter
                    // text.
                    statement.AddParameter(agency);
                    statement.AddParameter(type.ToString());
                    if ((filter != null) && (filter.getFilters().Count > 0))
                    {
                        fillSearchCriteria(filter.getFilters(), statement);
                    }

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        foreach (object row in set)
                        {
                            endpoints.Add(new Endpoint(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Couldn't find Endpoints with agency: " + agency + " and type: " + type, se);
            }

            return endpoints;
        }

        /// <summary>
        /// Find an Endpoint by its ID
        /// </summary>
        /// <param name="endpointId"></param>
        /// <returns></returns>
        public Endpoint findEndpoint(string endpointId)
        {
            // Null or empty ids are rejected with DaoException before any connection is opened;
            // this check sits outside the try, so it is not wrapped a second time.
            if (String.IsNullOrEmpty(endpointId))
            {
                throw new DaoException("EndpointId is null");
            }

            Endpoint endpoint = null;

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        statement.CommandText = "SELECT * FROM endpoints WHERE endpointId = ?";
                        statement.AddParameter(endpointId);

                        using (IDatabaseReader set = statement.ExecuteQuery())
                        {
                            // endpointId is the table's primary key, so at most one row comes
                            // back; when none does, endpoint stays null and null is returned
                            // rather than an exception.
                            while (set.Read())
                            {
                                endpoint = new Endpoint(set);
                            }
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Error could not find endpoint: " + endpointId, se);
            }

            return endpoint;
        }

        /// <summary>
        /// Find all Endpoints
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<Endpoint> findAllEndpoints(EndpointFilter filters, EndpointOrderBy orderBy)
        {
            List<Endpoint> endpoints = new List<Endpoint>();

            string constraints = "";
            if ((filters != null) && (filters.getFilters().Count > 0))
            {
                // Here the filter criteria follow WHERE, while the agency and type searches join
                // theirs with AND.
                constraints = WHERE + buildSearchCriteria(filters.getFilters());
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // No base value precedes the filter values, so the first bound parameter fills
                    // the first filter placeholder.
                    PreparedStatement statement = new PreparedStatement(con, CEndpointDatabaseWorker.HSQL_STATEMENT_ALL_ENDPOINTS + constraints + buildOrderCriteria(orderBy));

                    if ((filters != null) && (filters.getFilters().Count > 0))
                    {
                        fillSearchCriteria(filters.getFilters(), statement);
                    }

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        foreach (object row in set)
                        {
                            endpoints.Add(new Endpoint(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Couldn't find all endpoints", se);
            }

            return endpoints;
        }

        /// <summary>
        /// Deletes an endpoint in the database
        /// </summary>
        /// <param name="endpoint"></param>
        public void deleteEndpoint(Endpoint endpoint)
        {
            // Validation runs outside the try, so a null endpoint or empty id throws its own
            // DaoException and never reaches endpoint.ToString in the catch below.
            validateEndpoint(endpoint);

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        statement.CommandText = "DELETE FROM endpoints WHERE endpointId = ?";
                        statement.AddParameter(endpoint.EndpointId);
                        // The affected-row count is not checked, so deleting an id that is not
                        // stored completes without any error.
                        statement.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Error deleting endpoint: " + endpoint.ToString(), se);
            }
        }

        /// <summary>
        /// Updates an endpoint in the database or creates it
        /// </summary>
        /// <param name="endpoint"></param>
        public void updateEndpoint(Endpoint endpoint)
        {
            validateEndpoint(endpoint);
            try
            {
                //determine if endpoint exists in the database
                bool recordExists = recordEndpointExist(endpoint.EndpointId);
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // The row count taken just before, on a separate connection inside
                    // recordEndpointExist, picks the path: a stored id is rewritten through
                    // EndpointPreparedStatement.update, otherwise create adds it. Both statements
                    // are built from the whole endpoint, and a failure in the check is wrapped by
                    // the same catch as the write.
                    if (recordExists)
                    {
                        EndpointPreparedStatement sqlStatements = new EndpointPreparedStatement(endpoint);
                        var statement = sqlStatements.update(con);
                        statement.ExecuteNonQuery();
                    }
                    else
                    {
                        EndpointPreparedStatement sqlStatements = new EndpointPreparedStatement(endpoint);
                        var statement = sqlStatements.create(con);
                        statement.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Error updating endpoint: " + endpoint.ToString(), se);
            }
        }

        /// <summary>
        /// Find all agencies in all Endpoints
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<INavigationNode> findAllAgencies(EndpointFilter filter, EndpointOrderBy orderBy)
        {
            List<INavigationNode> nodes = new List<INavigationNode>();

            string constraints = "";
            if ((filter != null) && (filter.getFilters().Count > 0))
            {
                // This query has no WHERE of its own, so filter criteria are attached with WHERE.
                constraints = WHERE + buildSearchCriteria(filter.getFilters());
            }

            try
            {
                // DISTINCT returns each agency value once (ten endpoints spread over two agencies
                // give two rows), and the order clause applies to that reduced list.
                string sql = "SELECT DISTINCT agency FROM endpoints" + constraints + buildOrderCriteria(orderBy);

                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement statement = new PreparedStatement(con, sql);

                    if ((filter != null) && (filter.getFilters().Count > 0))
                    {
                        fillSearchCriteria(filter.getFilters(), statement);
                    }

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        // Rows are read with Read rather than by enumerating the reader; each
                        // becomes one NAV node labelled with its agency.
                        while (set.Read())
                        {
                            nodes.Add(CreateNavNodeFromEndpointAgency(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Error getting agencies", se);
            }

            return nodes;
        }

        /// <summary>
        /// Find all agencies for an Endpoint Type
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="type"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<INavigationNode> findAllAgenciesWithType(Endpoint.EType type, EndpointFilter filter, EndpointOrderBy orderBy)
        {
            List<INavigationNode> nodes = new List<INavigationNode>();

            string constraints = "";
            if ((filter != null) && (filter.getFilters().Count > 0))
            {
                // The criteria follow the fixed type condition, so they join with AND, and the
                // type value is bound before any filter value.
                constraints = AND + buildSearchCriteria(filter.getFilters());
            }

            try
            {
                string sql = "SELECT DISTINCT agency FROM endpoints WHERE type = ?" + constraints + buildOrderCriteria(orderBy);

                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement statement = new PreparedStatement(con, sql);
                    statement.AddParameter(type.ToString());

                    if ((filter != null) && (filter.getFilters().Count > 0))
                    {
                        fillSearchCriteria(filter.getFilters(), statement);
                    }

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        foreach (object row in set)
                        {
                            nodes.Add(CreateNavNodeFromEndpointAgency(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Couldn't find agencies with type: " + type, se);
            }

            return nodes;
        }

        /// <summary>
        /// Find all Endpoints that abide by the classic search criteria passed in
        /// </summary>
        /// <param name="textSearch"></param>
        /// <param name="iconId"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<INavigationNode> advancedSearchAgencies(List<string> textSearch, List<string> iconId, EndpointOrderBy orderBy = null)
        {
            List<INavigationNode> nodes = new List<INavigationNode>();

            try
            {
                // This selects agency and type, so an agency can appear once for each type; the
                // type is fixed to IWS, so in practice one row per agency. With no search terms the
                // clause is blank, so AND is only added when there is a condition to join.
                string searchCriteria = buildClassicSearch(textSearch, iconId);
                string sql = "SELECT DISTINCT agency,type FROM endpoints WHERE type = ?" +
                    (string.IsNullOrWhiteSpace(searchCriteria) ? "" : AND + searchCriteria) + buildOrderCriteria(orderBy);

                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement statement = new PreparedStatement(con, sql);
                    // IWS fills the type placeholder first; buildClassicSearchPreparedStatement
                    // then binds the same text and icon terms that were passed to
                    // buildClassicSearch, so the values line up with the placeholders that call
                    // wrote.
                    statement.AddParameter(Endpoint.EType.IWS.ToString());
                    buildClassicSearchPreparedStatement(statement, textSearch, iconId);

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        foreach (object row in set)
                        {
                            // Each distinct agency/type row becomes a node labelled only with its
                            // agency; nothing here reads the type column.
                            nodes.Add(CreateNavNodeFromEndpointAgency(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Couldn't find agencies with classic search", se);
            }

            return nodes;
        }

        /// <summary>
        /// Find the list of Endpoints in a given agency that abides by the classic search criteria.
        /// </summary>
        /// <param name="agencyName"></param>
        /// <param name="iconId"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<Endpoint> advancedSearchEndpointsInAgency(string agencyName, List<string> iconId, EndpointOrderBy orderBy = null)
        {
            List<Endpoint> endpoints = new List<Endpoint>();

            try
            {
                // Both fixed conditions come first, so the IWS type and then agencyName are bound
                // before any icon value.
                string sql = "SELECT * FROM endpoints WHERE type = ? AND agency = ?";

                //build our search criteria without text search
                string searchCriteria = buildClassicSearch(null, iconId);
                if (!string.IsNullOrWhiteSpace(searchCriteria))
                {
                    sql += AND + searchCriteria;
                }
                sql += buildOrderCriteria(orderBy);

                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement statement = new PreparedStatement(con, sql);
                    statement.AddParameter(Endpoint.EType.IWS.ToString());
                    statement.AddParameter(agencyName);
                    // null is passed for the text terms here as well as to buildClassicSearch, so
                    // the bound values match the icon-only criteria text.
                    buildClassicSearchPreparedStatement(statement, null, iconId);

                    using (IDatabaseReader set = statement.ExecuteQuery())
                    {
                        foreach (object row in set)
                        {
                            endpoints.Add(new Endpoint(set));
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Couldn't find endpoints with classic search", se);
            }

            return endpoints;
        }

        /// <summary>
        /// Labels the node with the current row's agency column; as string gives null instead of
        /// throwing when that value is not a string.
        /// </summary>
        private static INavigationNode CreateNavNodeFromEndpointAgency(IDatabaseReader set)
        {
            INavigationNode node = new NavigationNodeImpl()
            {
                Type = NodeType.NAV,
                Label = set["agency"] as string
            };

            return node;
        }

        /// <summary>
        /// Check to see that the endpoint is not null and not empty
        /// </summary>
        /// <param name="endpoint"></param>
        protected void validateEndpoint(Endpoint endpoint)
        {
            // A missing endpoint, or an id that is null or empty, fails with DaoException; neither
            // failure carries an inner exception.
            if (endpoint == null)
            {
                throw new DaoException("Endpoint passed to database is null");
            }
            if (String.IsNullOrEmpty(endpoint.EndpointId))
            {
                throw new DaoException("ID of Endpoint passed to database is null or empty");
            }
        }

        /// <summary>
        /// Check to see if an endpoint with this id exists
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected bool recordEndpointExist(String id)
        {
            // Counts rows with the given id and leaves the inherited recordExists to turn that
            // statement into a yes or no; with endpointId as primary key the count is 0 or 1.
            // Nothing here catches errors, so callers wrap them, and the connection is disposed
            // once the result returns.
            string sql = "SELECT count(*) as rowcount FROM endpoints WHERE endpointId=?";
            using (IDatabaseConnection con = db.GetNewConnection())
            {
                PreparedStatement ps = new PreparedStatement(con, sql);
                ps.AddParameter(id);
                return (recordExists(ps));
            }
        }

    }
}
