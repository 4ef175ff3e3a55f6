/*
 * Reads and writes rows of the incidents table, where each incident is keyed by its
 * incident_net_id. A save checks for an existing row and then updates or inserts through
 * IncidentPreparedStatement on one connection. Deletion removes the incident row and then asks the
 * file worker to delete that incident's files. Lookups return one incident by id, all incidents,
 * or those an endpoint belongs to through incident_members, and both argument problems and
 * database failures surface as DaoException.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Data;
using Selmenex.Commons.Dao.Worker.Prep;

namespace Selmenex.Commons.Dao.Worker {
    internal class IncidentsDatabaseWorker : BaseDatabaseWorker {
        /// <summary>
        /// SELECT * over the join returns the columns of both tables and Incident is built from the
        /// combined row; an endpoint listed twice for the same incident yields that incident twice.
        /// </summary>
        private const string HSQL_STATEMENT_FIND_INCIDENTS_MEMBER_IS_PART_OF =
            "SELECT * FROM incidents INNER JOIN incident_members ON incident_members.incident_net_id=incidents.incident_net_id WHERE incident_members.endpointId = ?";

        private IDatabase db;

        public IncidentsDatabaseWorker(IDatabase database) {
            if (database == null) {
                throw new DaoException("Database parameter is null",
                    new ArgumentNullException("database", "Parameter may not be null."));
            }

            db = database;
        }

        /// <summary>
        /// The incident row is deleted and its connection closed before the files are removed, with
        /// no transaction spanning both; if the file step throws, the incident row is already gone
        /// and the caller still gets a DaoException.
        /// </summary>
        public void deleteIncident(Incident incident) {
            validateIncident(incident);
            try {
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText = string.Format("DELETE FROM {0} WHERE {1} = ?", "incidents",
                            "incident_net_id");
                        command.AddParameter(incident.IncidentNetId);
                        command.ExecuteNonQuery();
                    }
                }

                new FileMessageDatabaseWorker(db).deleteAllFiles(incident.IncidentNetId);
            } catch (Exception ex) {
                throw new DaoException("Error deleting incident: " + incident, ex);
            }
        }

        /// <summary>
        /// The incidents primary key rejects a second row with the same id, so if another writer
        /// inserts between the count and the create, the insert fails and surfaces as DaoException
        /// instead of adding a duplicate.
        /// </summary>
        public void updateIncident(Incident incident) {
            validateIncident(incident);
            try {
                bool exists;
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText = string.Format("SELECT count(*) from {0} WHERE {1} = ?", "incidents",
                            "incident_net_id");
                        command.AddParameter(incident.IncidentNetId);
                        var count = command.ExecuteScalar();
                        // Only a boxed long above zero counts as existing; otherwise the create
                        // path runs.
                        exists = count is long && (long) count > 0L;
                    }

                    // One statement object serves both paths; the count decides whether it builds
                    // the update or the insert.
                    var incidentPreparedStatement = new IncidentPreparedStatement(incident);
                    if (exists) {
                        incidentPreparedStatement.update(connection).ExecuteNonQuery();
                    }
                    else {
                        incidentPreparedStatement.create(connection).ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) {
                throw new DaoException("Error updating incident: " + incident, ex);
            }
        }

        /// <summary>
        /// Reads at most one row, which the primary key guarantees; returns null when the id is
        /// unknown.
        /// </summary>
        public Incident findIncident(string incidentId) {
            Incident incident = null;
            if (string.IsNullOrWhiteSpace(incidentId))
                throw new DaoException("IncidentId is null",
                    new ArgumentNullException("incidentId", "incidentId is null or blank"));
            try {
                using (IDatabaseConnection databaseConnection = db.GetNewConnection()) {
                    using (IDatabaseCommand databaseCommand = databaseConnection.CreateCommand()) {
                        databaseCommand.CommandText = string.Format("SELECT * from {0} WHERE {1} = ?", "incidents",
                            "incident_net_id");
                        databaseCommand.AddParameter(incidentId);
                        using (IDatabaseReader databaseReader = databaseCommand.ExecuteQuery()) {
                            if (databaseReader.Read()) incident = new Incident(databaseReader);
                        }
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Error finding incident: " + incidentId, ex);
            }

            return incident;
        }

        public List<Incident> findIncidentsByMember(string endpointId) {
            List<Incident> incidentList = new List<Incident>();
            if (string.IsNullOrWhiteSpace(endpointId))
                throw new DaoException("Can't get incidents for endpoint: " + endpointId,
                    new ArgumentNullException("endpointId", "endpointId is null or blank"));
            try {
                using (IDatabaseConnection databaseConnection = db.GetNewConnection()) {
                    PreparedStatement preparedStatement =
                        new PreparedStatement(databaseConnection, HSQL_STATEMENT_FIND_INCIDENTS_MEMBER_IS_PART_OF);
                    preparedStatement.AddParameter(endpointId);
                    using (IDatabaseReader databaseReader = preparedStatement.ExecuteQuery()) {
                        // Iterates the reader itself instead of calling Read; the loop variable is
                        // ignored and each pass builds an Incident from the reader's current row.
                        foreach (object obj in databaseReader) incidentList.Add(new Incident(databaseReader));
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Could not find incidents for endpoint: " + endpointId, ex);
            }

            return incidentList;
        }

        /// <summary>
        /// Returns every incident, or an empty list for an empty table.
        /// </summary>
        public List<Incident> getAllIncidents() {
            List<Incident> incidentList = new List<Incident>();
            try {
                using (IDatabaseConnection databaseConnection = db.GetNewConnection()) {
                    using (IDatabaseCommand databaseCommand = databaseConnection.CreateCommand()) {
                        databaseCommand.CommandText = "SELECT * FROM incidents";
                        using (IDatabaseReader databaseReader = databaseCommand.ExecuteQuery()) {
                            while (databaseReader.Read()) {
                                incidentList.Add(new Incident(databaseReader));
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Error getting all incidents", ex);
            }

            return incidentList;
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so an id of only spaces passes here even though the lookups in this
        /// class reject blank ids.
        /// </summary>
        protected void validateIncident(Incident incident) {
            if (incident == null)
                throw new DaoException("Incident passed to database is null",
                    new ArgumentNullException("incident"));
            if (string.IsNullOrEmpty(incident.IncidentNetId))
                throw new DaoException("incident.IncidentNetID is invalid",
                    new ArgumentException("Parameter's ID is null or blank", "incident"));
        }
    }
}
