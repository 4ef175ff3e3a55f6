/*
 * Reads and writes talkgroups, their member endpoints and a global blocked-endpoint list in the
 * database passed to the constructor. Each public operation opens its own connection, runs one or
 * two parameterized statements and maps each result row into a Talkgroup, Endpoint or navigation
 * node. Any failure is rethrown as a DaoException with the original as inner exception. Writes
 * first run a SELECT count(*) on the key to choose between the prepared-statement builder's update
 * and create. Order clauses from buildOrderCriteria are appended to the end of each SELECT.
 */
using System;
using System.Collections.Generic;

using Selmenex.Commons.Data;
using Selmenex.Commons.Dao.Worker.Prep;
using Selmenex.Commons.Http.Message;

namespace Selmenex.Commons.Dao.Worker
{

    /// <summary>
    /// Database worker implementation.
    /// </summary>
    class TalkgroupDatabaseWorkerImpl : BaseDatabaseWorker, ITalkgroupDatabaseWorker
    {
        // Talkgroups
        private const String HSQL_STATEMENT_FIND_TALKGROUPS = "SELECT * FROM talkgroup";
        /// <summary>
        /// The single placeholder receives the string form of Incident.EType.TALKGROUP_ADHOC.
        /// </summary>
        private const String HSQL_STATEMENT_FIND_ADHOC = "SELECT * FROM talkgroup WHERE type = ?";
        /// <summary>
        /// Returns talkgroups of the given type that have a talkgroup_endpoint row for the given
        /// endpointId. A talkgroup holding that endpoint in two rows is returned twice.
        /// </summary>
        private const String HSQL_STATEMENT_FIND_MANAGED = "SELECT * FROM talkgroup INNER JOIN talkgroup_endpoint ON talkgroup.talkgroup_name=talkgroup_endpoint.talkgroup_name WHERE talkgroup.type = ? AND talkgroup_endpoint.endpointId = ?";
        
        /// <summary>
        /// The INNER JOIN drops member rows whose endpointId has no endpoints row. The placeholders
        /// are talkgroup name, then agency.
        /// </summary>
        private const String HSQL_STATEMENT_ENDPOINT_IN_AGENCY_IN_TALKGROUP = "SELECT * FROM talkgroup_endpoint INNER JOIN endpoints ON talkgroup_endpoint.endpointId=endpoints.endpointId WHERE talkgroup_endpoint.talkgroup_name = ? AND talkgroup_endpoint.agency = ?";

        /// <summary>
        /// This is the same SQL text as HSQL_STATEMENT_ALL_AGENCIES, so the online and all agency
        /// queries return the same rows.
        /// </summary>
        private const String HSQL_STATEMENT_AGENCY_IN_TALKGROUP = "SELECT DISTINCT agency FROM talkgroup_endpoint WHERE talkgroup_name = ?";

        /// <summary>
        /// The INNER JOIN returns only members that also have an endpoints row, which separates the
        /// online endpoint queries from the LEFT JOIN queries below.
        /// </summary>
        private const String HSQL_STATEMENT_ENDPOINTS_IN_TALKGROUP = "SELECT * FROM talkgroup_endpoint INNER JOIN endpoints ON talkgroup_endpoint.endpointId=endpoints.endpointId WHERE talkgroup_endpoint.talkgroup_name = ?";

        /// <summary>
        /// The LEFT JOIN keeps blocked endpoints that have no endpoints row; their endpoint columns
        /// come back null.
        /// </summary>
        private const String HSQL_STATEMENT_FIND_ALL_BLOCKED_ENDPOINTS = "SELECT * FROM blocked_endpoint LEFT JOIN endpoints ON blocked_endpoint.endpointId=endpoints.endpointId";

        private const String HSQL_STATEMENT_DELETE_MANAGED = "DELETE FROM talkgroup WHERE type = ?";

        /// <summary>
        /// The LEFT JOIN returns every member row of the talkgroup, with null endpoints columns
        /// where no matching endpoint exists.
        /// </summary>
        private const String HSQL_STATEMENT_ALL_ENDPOINTS = "SELECT * FROM talkgroup_endpoint LEFT JOIN endpoints ON endpoints.endpointId=talkgroup_endpoint.endpointId WHERE talkgroup_endpoint.talkgroup_name = ?";
        private const String HSQL_STATEMENT_ALL_AGENCIES = "SELECT DISTINCT agency FROM talkgroup_endpoint WHERE talkgroup_name = ?";
        /// <summary>
        /// Placeholder order is agency first, then talkgroup name, the reverse of the INNER JOIN
        /// agency query.
        /// </summary>
        private const String HSQL_STATEMENT_ALL_ENDPOINTS_IN_AGENCY = "SELECT * FROM talkgroup_endpoint LEFT JOIN endpoints ON talkgroup_endpoint.endpointId=endpoints.endpointId WHERE talkgroup_endpoint.agency = ? AND talkgroup_endpoint.talkgroup_name = ?";

        /** The database reference. */
        private IDatabase db;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="database">The database to read and write to.</param>
        public TalkgroupDatabaseWorkerImpl(IDatabase database)
        {
            // validate params
            if (database == null)
            {
                throw new DaoException("Null database parameter", new ArgumentNullException("database", "Database cannot be null"));
            }

            // The connection source for every method; each call gets a fresh connection from it
            // and disposes it afterwards.
            db = database;

        } // !ctor TalkgroupDatabaseWorkerImpl

        /// <summary>
        /// Adds the CREATE TABLE IF NOT EXISTS statements for the three tables to the caller's list
        /// without running them. No keys or unique constraints are declared, so one row per key
        /// depends on the count checks in the update methods.
        /// </summary>
        public void GetTableClasses(List<String> sqlStatements)
        {
            sqlStatements.Add("create table if not exists talkgroup(talkgroup_name VARCHAR(1000), creator VARCHAR(1000), type VARCHAR(1000), talkgroup_active BOOLEAN NULL );");
            sqlStatements.Add("create table if not exists talkgroup_endpoint(talkgroup_name VARCHAR(1000), endpointId VARCHAR(1000), endpoint_name VARCHAR(1000), agency VARCHAR(1000) );");

            // BLOCKED TALKGROUP ENDPOINT TABLE
            // A table of all blocked endpoints. This is for endpoints blocked across all talkgroups. 
            // We only need the endpoints identifier (id & name). If we need more a join with endpoints can be performed. 
            //
            // We are not using a join table for this single primary key set.
            sqlStatements.Add("create table if not exists blocked_endpoint(endpointId VARCHAR(1000), agency VARCHAR(1000), endpoint_name VARCHAR(1000) );");

        } // !getTableClasses

        /// <summary>
        /// Drops all three tables; the statements from GetTableClasses must run again before the
        /// other methods can use them.
        /// </summary>
        public void cleanUpTalkgroupTables()
        {
            // Drop all tables.
            db.dropTable("talkgroup");
            db.dropTable("talkgroup_endpoint");
            db.dropTable("blocked_endpoint");

        } // !cleanUpTalkgroupTables

        /// <summary>
        /// Deletes only talkgroup rows whose type is the managed type; their talkgroup_endpoint
        /// rows stay in place.
        /// </summary>
        public void clearManagedTalkgroups()
        {
            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_DELETE_MANAGED);
                    st.AddParameter(Incident.EType.TALKGROUP_MANAGED.ToString());
                    st.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to clear Managed talkgroup list", e);
            }

        } // !clearManagedTalkgroups

        /// <summary>
        /// Returns null when no row matches. If several rows share the name, the last one read is
        /// returned.
        /// </summary>
        public Talkgroup getTalkgroup(String talkgroupName)
        {
            // Validate the talkgroup name is valid
            validateTalkgroupName(talkgroupName);
            Talkgroup tg = null;

            // Attempt to fetch all of the basic record information.
            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        command.CommandText=(String.Format("SELECT * FROM {0} WHERE {1} = ?", "talkgroup", "talkgroup_name"));
                        command.AddParameter(talkgroupName);

                        using (IDatabaseReader st = command.ExecuteQuery())
                        {
                            while (st.Read())
                            {
                                tg = new Talkgroup(st);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to get talkgroup with name: " + talkgroupName, e);
            }

            return tg;

        } // !getTalkgroup

        /// <summary>
        /// Returns talkgroups of every type; an empty table yields an empty list rather than null.
        /// </summary>
        public List<Talkgroup> getTalkgroups(TalkgroupOrderBy orderBy)
        {
            // Create a new list of Talkgroups to be returned to the caller.
            List<Talkgroup> talkgroups = new List<Talkgroup>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_FIND_TALKGROUPS + buildOrderCriteria(orderBy));

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            talkgroups.Add(new Talkgroup(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getTalkgroups!", e);
            }

            return talkgroups;

        } // !getTalkgroups

        public List<Talkgroup> getAdhocTalkgroups(TalkgroupOrderBy orderBy)
        {
            // Create a new list of Talkgroups to be returned to the caller.
            List<Talkgroup> talkgroups = new List<Talkgroup>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {

                    // Prepare the HSQL statement with the following parameters
                    //      type -> the type of talkgroups we are looking for
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_FIND_ADHOC + buildOrderCriteria(orderBy));
                    st.AddParameter(Incident.EType.TALKGROUP_ADHOC.ToString());

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            talkgroups.Add(new Talkgroup(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to get adhoc talkgroups", e);
            }

            return talkgroups;

        } // !getAdhocTalkgroups

        /// <summary>
        /// Throws before opening a connection when endpointId is blank.
        /// </summary>
        public List<Talkgroup> getManagedTalkgroupsEndpointIsPartOf(String endpointId, TalkgroupOrderBy orderBy)
        {
            if (String.IsNullOrWhiteSpace(endpointId))
            {
                throw new DaoException("endpointId is null", new ArgumentNullException("endpointId", "endpointId parameter may not be null or blank"));
            }

            // Create a new list of Talkgroups to be returned to the caller.
            List<Talkgroup> managedTalkgroupsEndpointIsPartOf = new List<Talkgroup>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // Prepare the HSQL statement with the following parameters
                    //      type -> the type of talkgroups we are looking for
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_FIND_MANAGED + buildOrderCriteria(orderBy));
                    // Values follow the placeholders: type first, then endpointId.
                    st.AddParameter(Incident.EType.TALKGROUP_MANAGED.ToString());
                    st.AddParameter(endpointId);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            managedTalkgroupsEndpointIsPartOf.Add(new Talkgroup(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to get Managed talkgroups endpoint " + endpointId + " is part of", e);
            }

            return managedTalkgroupsEndpointIsPartOf;

        } // !getManagedTalkgroupsEndpointIsPartOf

        /// <summary>
        /// Each distinct agency value in the talkgroup becomes one navigation node.
        /// </summary>
        public List<INavigationNode> getOnlineAgenciesInTalkgroup(String talkgroupName, TalkgroupEndpointOrderBy orderBy)
        {
            // Validate the passed in Talkgroup is valid.
            validateTalkgroupName(talkgroupName);
            List<INavigationNode> agencies = new List<INavigationNode>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_AGENCY_IN_TALKGROUP + buildOrderCriteria(orderBy));
                    st.AddParameter(talkgroupName);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            agencies.Add(createNavigationFromSet(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getOnlineAgenciesInTalkgroup: " + talkgroupName, e);
            }

            return agencies;

        } // !getOnlineAgenciesInTalkgroup

        /// <summary>
        /// Online here means the member has a matching endpoints row through the INNER JOIN;
        /// members without one are left out.
        /// </summary>
        public List<Endpoint> getOnlineEndpointsInTalkgroup(String talkgroupName, TalkgroupEndpointOrderBy orderBy)
        {
            // Validate that the passed in Talkgroup name is valid.
            validateTalkgroupName(talkgroupName);
            List<Endpoint> endpoints = new List<Endpoint>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_ENDPOINTS_IN_TALKGROUP + buildOrderCriteria(orderBy));
                    st.AddParameter(talkgroupName);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        // Loop through all returned sets
                        while (reader.Read())
                        {
                            endpoints.Add(new Endpoint(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getOnlineEndpointsInTalkgroup", e);
            }

            return endpoints;

        } // !getOnlineEndpointsInTalkgroup

        public List<Endpoint> getOnlineEndpointsInAgencyInTalkgroup(
                String talkgroupName, String agency, TalkgroupEndpointOrderBy orderBy)
        {
            // Validate the passed in Talkgroup name is valid.
            validateTalkgroupName(talkgroupName);
            List<Endpoint> endpoints = new List<Endpoint>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_ENDPOINT_IN_AGENCY_IN_TALKGROUP + buildOrderCriteria(orderBy));
                    st.AddParameter(talkgroupName);
                    // agency is passed as given, with no blank check like the one applied to the
                    // talkgroup name.
                    st.AddParameter(agency);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        // Loop through all returned sets
                        while (reader.Read())
                        {
                            endpoints.Add(new Endpoint(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getOnlineEndpointsInAgencyInTalkgroup!", e);
            }

            return endpoints;

        } // !getOnlineEndpointsInAgencyInTalkgroup

        public List<INavigationNode> getAllAgenciesInTalkgroup(String talkgroupName, TalkgroupEndpointOrderBy orderBy)
        {
            // Validate the passed in talkgroup name is valid.
            validateTalkgroupName(talkgroupName);
            List<INavigationNode> agencies = new List<INavigationNode>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_ALL_AGENCIES + buildOrderCriteria(orderBy));
                    st.AddParameter(talkgroupName);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            agencies.Add(createNavigationFromSet(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getAllAgenciesInTalkgroup for talkgroup: " + talkgroupName, e);
            }

            return agencies;

        } // !getAllAgenciesInTalkgroup

        /// <summary>
        /// Unlike getOnlineEndpointsInTalkgroup, members with no endpoints row are still returned.
        /// </summary>
        public List<Endpoint> getAllEndpointsInTalkgroup(String talkgroupName, TalkgroupEndpointOrderBy orderBy)
        {
            // Validate the passed in talkgroup name is valid.
            validateTalkgroupName(talkgroupName);
            List<Endpoint> endpoints = new List<Endpoint>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_ALL_ENDPOINTS + buildOrderCriteria(orderBy));
                    st.AddParameter(talkgroupName);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        while (reader.Read())
                        {
                            endpoints.Add(new Endpoint(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getAllEndpointsInTalkgroup for talkgroup: " + talkgroupName, e);
            }

            return endpoints;

        } // !getAllEndpointsInTalkgroup

        public List<Endpoint> getAllEndpointsInAgencyInTalkgroup(
                String talkgroupName, String agency, TalkgroupEndpointOrderBy orderBy)
        {

            // Validate the passed in talkgroup name is valid.
            validateTalkgroupName(talkgroupName);
            List<Endpoint> endpoints = new List<Endpoint>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_ALL_ENDPOINTS_IN_AGENCY + buildOrderCriteria(orderBy));
                    // Agency is added first because HSQL_STATEMENT_ALL_ENDPOINTS_IN_AGENCY puts
                    // the agency condition before the talkgroup condition.
                    st.AddParameter(agency);
                    st.AddParameter(talkgroupName);

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        foreach (Object row in reader)
                        {
                            endpoints.Add(new Endpoint(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getAllEndpointsInTalkgroup for talkgroup: " + talkgroupName, e);
            }

            return endpoints;

        } // !getAllEndpointsInAgencyInTalkgroup

        /// <summary>
        /// Inserts the talkgroup when no row has its name; otherwise it runs the update built from
        /// the same Talkgroup.
        /// </summary>
        public void updateTalkgroup(Talkgroup talkgroup)
        {
            // Before doing anything make sure the passed in Talkgroup is valid.
            validateTalkgroup(talkgroup);

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {

                    // Does this talkgroup exist in the table.
                    Boolean update = false;

                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        command.CommandText= (String.Format("SELECT count(*) FROM {0} WHERE {1} = ?", "talkgroup", "talkgroup_name"));
                        command.AddParameter(talkgroup.Name);

                        Object obj = command.ExecuteScalar();

                        // update is true only when the scalar is a boxed long above zero. Any
                        // other result, including a count returned as another numeric type, takes
                        // the insert branch.
                        update = ((obj is long) && (((long)obj) > 0L));

                    }

                    // if update is true this is an updateRequest call. Otherwise it is an insertRequest call.
                    if (update == true)
                    {
                        new TalkgroupPreparedStatement(talkgroup).update(con).ExecuteNonQuery();
                    }
                    else
                    {
                        new TalkgroupPreparedStatement(talkgroup).create(con).ExecuteNonQuery();
                    }
                }

            }
            catch (Exception e)
            {
                throw new DaoException("Error updating talkgroup: " + talkgroup.ToString(), e);
            }

        } // !updateTalkgroup

        /// <summary>
        /// Inserts or updates one member row keyed by talkgroup name and endpointId, using the same
        /// count-then-write steps as updateTalkgroup.
        /// </summary>
        public void updateEndpoint(String talkgroupName, TalkgroupEndpoint endpoint)
        {
            // Before doing anything make sure the passed in Talkgroup is valid.
            validateTalkgroupName(talkgroupName);

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {

                    // Does this endpoint exist in the table.
                    Boolean update = false;

                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        command.CommandText=(String.Format("SELECT count(*) FROM {0} WHERE {1} = ? AND {2} = ?", "talkgroup_endpoint", "talkgroup_name", "endpointId"));
                        command.AddParameter(talkgroupName);
                        command.AddParameter(endpoint.EndpointId);

                        Object obj = command.ExecuteScalar();

                        update = ((obj is long) && (((long)obj) > 0L));
                    }

                    // The builder's create and update check endpointId; a blank id raises a
                    // DaoException here, which the catch below wraps once more.
                    TalkgroupEndpointPreparedStatement stmt = new TalkgroupEndpointPreparedStatement(talkgroupName, endpoint);

                    // if update is true this is an updateRequest call. Otherwise it is an insertRequest call.
                    if (update == true)
                    {
                        stmt.update(con).ExecuteNonQuery();
                    }
                    else
                    {
                        stmt.create(con).ExecuteNonQuery();
                    }
                }

            }
            catch (Exception e)
            {
                throw new DaoException("Error updating endpoint" + endpoint, e);
            }

        } // !updateEndpoint

        /// <summary>
        /// Builds a Talkgroup with only Name set and runs the delete statement
        /// TalkgroupPreparedStatement produces from it. This method issues no delete against
        /// talkgroup_endpoint.
        /// </summary>
        public void deleteTalkgroup(String talkgroupName)
        {
            // Validate the passed in talkgroupName is valid.
            validateTalkgroupName(talkgroupName);

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // Only setting the talkgroup name since we are not that fancy.
                    new TalkgroupPreparedStatement(new Talkgroup
                    {
                        Name = talkgroupName
                    }).delete(con).ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Error trying to delete talkgroup with name: " + talkgroupName, e);
            }

        } // !deleteTalkgroup

        /// <summary>
        /// There is no name check here. The builder's constructor rejects a blank talkgroup name
        /// and its delete rejects a blank endpointId, both inside the try, so either one surfaces
        /// as a DaoException wrapping a DaoException.
        /// </summary>
        public void deleteTalkgroupEndpoint(String talkgroupName, String endpointId)
        {
            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // Only setting the endpointId since we are not that fancy.
                    new TalkgroupEndpointPreparedStatement(talkgroupName, new TalkgroupEndpoint{
                        EndpointId = endpointId
                    }).delete(con).ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Error trying to delete endpoint: " + endpointId, e);
            }

        } // !deleteTalkgroupEndpoint

        /// <summary>
        /// Checks the endpoint and its id before opening a connection, then inserts or updates the
        /// blocked_endpoint row for that id.
        /// </summary>
        public void updateBlockedEndpoint(TalkgroupEndpoint endpoint)
        {
            // Validate the components.
            if (endpoint == null)
            {
                throw new DaoException("endpoint is null", new ArgumentNullException("endpoint", "endpoint parameter may not be null"));
            }

            if (String.IsNullOrWhiteSpace(endpoint.EndpointId))
            {
                throw new DaoException("endpoint.endpointId is invalid", new ArgumentException("endpoint", "The endpoint parameter has an null or blank endpointId"));
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {

                    // Does this endpoint exist in the table.
                    Boolean update = false;

                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        command.CommandText=(String.Format("SELECT count(*) FROM {0} WHERE {1} = ?", "blocked_endpoint", "endpointId"));
                        command.AddParameter(endpoint.EndpointId);

                        Object obj = command.ExecuteScalar();

                        update = ((obj is long) && (((long)obj) > 0L));
                    }

                    BlockedEndpointPreparedStatement stmt = new BlockedEndpointPreparedStatement(endpoint);

                    // if update is true this is an updateRequest call. Otherwise it is an insertRequest call.
                    if (update == true)
                    {
                        stmt.update(con).ExecuteNonQuery();
                    }
                    else
                    {
                        stmt.create(con).ExecuteNonQuery();
                    }
                }

            }
            catch (Exception e)
            {
                throw new DaoException("Error updating endpoint" + endpoint, e);
            }

        } // !updateBlockedEndpoint

        /// <summary>
        /// A blank endpointId is rejected by the builder's validate inside the try and reported
        /// through the catch below.
        /// </summary>
        public void deleteBlockedEndpoint(String endpointId)
        {
            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    // Only setting the endpointId since we are not that fancy.
                    new BlockedEndpointPreparedStatement(new TalkgroupEndpoint
                    {
                        EndpointId = endpointId
                    }).delete(con).ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Error trying to delete endpoint: " + endpointId, e);
            }

        } // !deleteBlockedEndpoint

        /// <summary>
        /// Blocked endpoints are global rather than per talkgroup. The LEFT JOIN keeps entries
        /// whose endpoint is missing from the endpoints table.
        /// </summary>
        public List<Endpoint> getBlockedEndpoints(BlockedEndpointOrderBy orderBy)
        {
            // Create a new list of endpoints to be returned to the caller.
            List<Endpoint> endpoints = new List<Endpoint>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    PreparedStatement st = new PreparedStatement(con, HSQL_STATEMENT_FIND_ALL_BLOCKED_ENDPOINTS + buildOrderCriteria(orderBy));

                    using (IDatabaseReader reader = st.ExecuteQuery())
                    {
                        // Loop through all returned sets
                        while (reader.Read())
                        {
                            endpoints.Add(new Endpoint(reader));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Unable to getBlockedEndpoints", e);
            }

            return endpoints;

        } // !getBlockedEndpoints

        /// <summary>
        /// Creates a Navigation node from the passed in reader.
        /// </summary>
        /// <param name="reader">the reader who is reading the set.</param>
        /// <returns>An INavigationNode object</returns>
        protected INavigationNode createNavigationFromSet(IDatabaseReader reader)
        {

            // Only the agency column is read, so this works on the DISTINCT agency queries, which
            // return nothing else.
            NavigationNodeImpl node = new NavigationNodeImpl();

            node.Type=(NodeType.NAV);
            // The as cast gives a null label when the column value is not a string.
            node.Label=(reader["agency"] as String);

            return node;

        } // !createNavigationFromSet

        /// <summary>
        /// Validate the talkgroup and throw a comprehensible exception if there is an issue.
        /// </summary>
        /// <param name="talkgroup">Talkgroup to validate</param>
        /// <exception cref="DaoException">if the talkgroup is invalid</exception>
        protected void validateTalkgroup(Talkgroup talkgroup)
        {
            // Validate we got our talkgroup passed in.
            if (talkgroup == null)
            {
                throw new DaoException("Incident passed to database is null", new ArgumentNullException("talkgroup", "Talkgroup parameter cannot be null."));
            }
            validateTalkgroupName(talkgroup.Name);

        } // !validateTalkgroup

        /// <summary>
        /// Ensures the passed in talkgroup name is neither null nor blank.
        /// </summary>
        /// <param name="talkgroupName">Talkgroup name to validate</param>
        private void validateTalkgroupName(String talkgroupName)
        {

            // Validate we got our talkgroupName
            if (String.IsNullOrWhiteSpace(talkgroupName))
            {
                throw new DaoException("talkgroupName is null or blank", new ArgumentNullException("talkgroupName", "talkgroupName parameter may not be null or blank"));
            }

        } // !ValidateTalkgroupName
    }
}
