/*
 * Stores and reads the rows that tie endpoints to incidents in incident_members. A save validates
 * both ids, counts existing rows for the pair and then updates or inserts through
 * IncidentMemberPreparedStatement on the same connection, holding a lock on the shared IDatabase
 * object throughout. Lookups inner-join incident_members with endpoints, and the per-incident list
 * also joins incidents, so a member row whose endpoint is missing is never returned. Each database
 * failure is rethrown as DaoException carrying the original exception.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Data;
using Selmenex.Commons.Dao.Worker.Prep;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Worker {
    internal class IncidentMemberDatabaseWorker : BaseDatabaseWorker {
        /// <summary>
        /// The inner joins drop members whose incident row or endpoint row is missing. The single
        /// placeholder is the incident id; findIncidentMembers appends filter conditions and
        /// ordering after this WHERE, so their placeholders follow this one.
        /// </summary>
        private const string SQL_FIND_MEMBERS_IN_INCIDENT =
            "SELECT endpoints.*, incident_members.* FROM incident_members INNER JOIN incidents ON incident_members.incident_net_id=incidents.incident_net_id INNER JOIN endpoints ON incident_members.endpointId=endpoints.endpointId "
            + "WHERE incident_members.incident_net_id = ?";

        /// <summary>
        /// Parameters are endpoint id first, then incident id; only endpoints is joined, so no
        /// incidents row is needed for a match.
        /// </summary>
        private const string SQL_FIND_INCIDENT_MEMBER =
            "SELECT endpoints.*, incident_members.* FROM incident_members INNER JOIN endpoints ON endpoints.endpointId=incident_members.endpointId "
            + "WHERE incident_members.endpointId = ? AND incident_members.incident_net_id = ?";

        private IDatabase db;

        public IncidentMemberDatabaseWorker(IDatabase database) {
            if (database == null) throw new DaoException(new ArgumentNullException("database", "Parameter cannot be null"));
            db = database;
        }

        /// <summary>
        /// Both ids must be non-blank because together they identify the row, and no table
        /// constraint enforces that pairing.
        /// </summary>
        public void updateIncidentMember(IncidentMember incidentMember) {
            if (incidentMember == null)
                throw new DaoException("IncidentMember is null",
                    new ArgumentNullException("incidentMember", "Parameter cannot be null"));
            // Validation runs outside the try block, so these DaoExceptions reach the caller as
            // thrown rather than wrapped a second time.
            if (string.IsNullOrWhiteSpace(incidentMember.IncidentNetId) ||
                string.IsNullOrWhiteSpace(incidentMember.EndpointId))
                throw new DaoException("IncidentMember has invalid IDs",
                    new ArgumentException("incidentMember", "Fields IncidentNetId or EndpointId are null or blank"));
            try {
                // The count and the write run on one connection with no transaction; saves take
                // the database's lock, so two concurrent callers cannot both see zero and insert.
                bool exists;
                lock (db)
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText = string.Format("SELECT count(*) FROM {0} WHERE {1} = ? and {2} = ?", "incident_members",
                            "incident_net_id", "endpointId");
                        command.AddParameter(incidentMember.IncidentNetId);
                        command.AddParameter(incidentMember.EndpointId);
                        var count = command.ExecuteScalar();
                        // Only a boxed long greater than zero counts as an existing row; a null
                        // result or any other type sends the member down the insert path. For
                        // example a count of 1 selects update, a count of 0 selects create.
                        exists = count is long && (long) count > 0L;
                    }
                    // The prepared statement runs on the same connection as the count, so both
                    // steps happen while the lock is held.
                    if (exists)
                        new IncidentMemberPreparedStatement(incidentMember).update(connection).ExecuteNonQuery();
                    else
                        new IncidentMemberPreparedStatement(incidentMember).create(connection).ExecuteNonQuery();
                }
            } catch (Exception ex) {
                throw new DaoException("Error updating incidentMember: " + incidentMember, ex);
            }
        }

        /// <summary>
        /// Removes every row for the pair, which also clears any duplicates; a pair with no row
        /// deletes nothing and raises no error. This path takes no lock.
        /// </summary>
        public void deleteIncidentMember(RemoveIncidentMember incidentMember) {
            if (incidentMember == null)
                throw new DaoException("IncidentMember is null", new ArgumentNullException("incidentMember"));
            if (string.IsNullOrWhiteSpace(incidentMember.IncidentNetId) ||
                string.IsNullOrWhiteSpace(incidentMember.EndpointId))
                throw new DaoException("IncidentMember has invalid IDs",
                    new ArgumentException("incidentMember", "Fields IncidentNetId or EndpointId are null or blank"));
            try {
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText = string.Format("DELETE FROM {0} WHERE {1} = ? AND {2} = ?", "incident_members",
                            "incident_net_id", "endpointId");
                        command.AddParameter(incidentMember.IncidentNetId);
                        command.AddParameter(incidentMember.EndpointId);
                        command.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Error updating incidentMember: " + incidentMember, ex);
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing matches; a blank incident id throws
        /// before any connection opens.
        /// </summary>
        public List<IncidentMember> findIncidentMembers(string incidentId, EndpointFilter filter,
            EndpointOrderBy orderBy) {
            List<IncidentMember> incidentMemberList = new List<IncidentMember>();
            if (string.IsNullOrWhiteSpace(incidentId))
                throw new DaoException("Could not find incident: " + incidentId,
                    new ArgumentNullException("incidentId", "incidentId is null or blank"));
            var str = "";
            // The filter clause is built here and its values are bound after the incident id
            // below; both places test the same condition, so the number of placeholders and bound
            // values stays equal.
            if (filter != null && filter.getFilters().Count > 0)
                str = AND + buildSearchCriteria(filter.getFilters());
            try {
                using (IDatabaseConnection databaseConnection = db.GetNewConnection()) {
                    PreparedStatement preparedStatement =
                        new PreparedStatement(databaseConnection,
                            SQL_FIND_MEMBERS_IN_INCIDENT + str + buildOrderCriteria(orderBy));
                    // The incident id must be bound first because its placeholder precedes those
                    // of the filter clause.
                    preparedStatement.AddParameter(incidentId);
                    if (filter != null && filter.getFilters().Count > 0)
                        fillSearchCriteria(filter.getFilters(), preparedStatement);
                    using (IDatabaseReader databaseReader = preparedStatement.ExecuteQuery()) {
                        while (databaseReader.Read()) incidentMemberList.Add(new IncidentMember(databaseReader));
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Error getting members for incident: " + incidentId, ex);
            }
            return incidentMemberList;
        }

        public IncidentMember findIncidentMember(string endpointId, string incidentId) {
            IncidentMember incidentMember = null;
            // Both ids are required; either one blank throws before the query.
            if (string.IsNullOrWhiteSpace(incidentId) || string.IsNullOrWhiteSpace(endpointId))
                throw new DaoException("IncidentMember has invalid IDs",
                    new ArgumentNullException("incidentMember", "Parameter incidentId or endpointId is null or blank"));
            try {
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    PreparedStatement preparedStatement = new PreparedStatement(connection, SQL_FIND_INCIDENT_MEMBER);
                    preparedStatement.AddParameter(endpointId);
                    preparedStatement.AddParameter(incidentId);
                    using (IDatabaseReader databaseReader = preparedStatement.ExecuteQuery()) {
                        while (databaseReader.Read()) incidentMember = new IncidentMember(databaseReader);
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Error getting incidentMember: " + endpointId + " in " + incidentId, ex);
            }
            return incidentMember;
        }

        /// <summary>
        /// Copies ten endpoint fields from the member into a new Endpoint and saves it through the
        /// endpoint worker; any other Endpoint property keeps the value a new Endpoint starts with.
        /// </summary>
        protected void updateEndpointFromMember(IncidentMember member) {
            if (member == null)
                throw new DaoException("Null parameter", new ArgumentNullException("member", "Parameter cannot be null."));
            Endpoint endpoint = new Endpoint {
                EndpointId = member.EndpointId,
                Agency = member.Agency,
                Capability = member.Capability,
                DoNotDisturb = member.DoNotDisturb,
                Controllable = member.Controllable,
                IconIndex = member.IconIndex,
                Location = member.Location,
                Name = member.Name,
                Secured = member.Secured,
                Type = member.Type
            };
            try {
                new EndpointDatabaseWorkerImpl(db).updateEndpoint(endpoint);
            } catch (Exception ex) {
                throw new DaoException("couldn't update ednpoint: " + member.EndpointId + " from incidentMember", ex);
            }
        }
    }
}
