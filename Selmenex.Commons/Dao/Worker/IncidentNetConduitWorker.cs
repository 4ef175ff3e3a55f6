/*
 * Keeps the conduit records of each incident in incident_net_conduit, where a row is identified by
 * its incident id together with its name. A save counts rows for that pair and then either builds
 * a partial UPDATE, whose SET list and bound values both come from the conduit's non-empty fields
 * in one fixed order, or inserts all eight columns. Reads return the whole table, the rows of one
 * incident optionally narrowed by type, or a single named conduit. Validation happens before any
 * connection opens, and storage errors are rethrown as DaoException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Worker {
    internal class IncidentNetConduitWorker : BaseDatabaseWorker {
        private const string INSERT_COLUMNS =
            " (incident_net_id, conduit, endpointId, rx_enabled, flow_state, name, flow, type ) VALUES (?,?,?,?,?,?,?,?)";

        private const string QUESTION = " = ? ";
        /// <summary>
        /// Used by the UPDATE path; its two placeholders are bound last by fillWhere, after all SET
        /// values.
        /// </summary>
        private const string WHERE_STATEMENT = " WHERE incident_net_id = ?  AND name = ? ";
        private const string SET_INCIDENT_ID = "incident_net_id = ? ";
        private const string SET_CONDUIT = "conduit = ? ";
        private const string SET_ENDPOINT_ID = "endpointId = ? ";
        private const string SET_RX_ENABLED = "rx_enabled = ? ";
        private const string SET_FLOW_STATE = "flow_state = ? ";
        private const string SET_NAME = "name = ? ";
        private const string SET_FLOW = "flow = ? ";
        private const string SET_TYPE = "type = ? ";
        private const string SET_TIMESTAMP = "auto_timestamp = ? ";
        private IDatabase db;

        public IncidentNetConduitWorker(IDatabase database) {
            if (database == null) {
                throw new DaoException("Null database parameter",
                    new ArgumentNullException("database", "Database cannot be null"));
            }

            db = database;
        }

        /// <summary>
        /// validateConduit guarantees a non-blank IncidentNetId and Name, so the UPDATE built below
        /// always has at least the incident_net_id and name assignments and the WHERE always has
        /// values. No lock is taken around the count and the write.
        /// </summary>
        public void updateIncidentNetConduit(UpdateIncidentNetConduit conduit) {
            validateConduit(conduit);
            try {
                bool exists;
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText =
                            "SELECT count(*) as rowcount FROM incident_net_conduit WHERE incident_net_id = ? AND name = ?";
                        command.AddParameter(conduit.IncidentNetId);
                        command.AddParameter(conduit.Name);
                        var count = command.ExecuteScalar();
                        // Only a boxed long above zero means the pair exists; anything else leads
                        // to an insert.
                        exists = count is long && (long) count > 0L;
                    }

                    if (exists) {
                        // Null or empty fields are left out of both the SET list and the
                        // parameters, so an update never clears a stored column. Example: id i1,
                        // name n1, type video, other strings empty and RxEnabled null gives
                        // assignments for incident_net_id, name and type bound to i1, n1, video,
                        // followed by i1 and n1 for the WHERE, five values in all.
                        createConduitMessagePreparedStatement(connection,
                            "UPDATE incident_net_conduit" + createConduitMessageSchema(conduit) + WHERE_STATEMENT,
                            conduit)
                            .ExecuteNonQuery();
                    }
                    else {
                        using (IDatabaseCommand databaseCommand = connection.CreateCommand()) {
                            // Every column is bound here, empty or null values included; parameter
                            // order follows this INSERT's column list, which differs from the
                            // order the UPDATE path uses.
                            databaseCommand.CommandText =
                                "INSERT INTO incident_net_conduit (incident_net_id, conduit, endpointId, rx_enabled, flow_state, name, flow, type ) VALUES (?,?,?,?,?,?,?,?)";
                            databaseCommand.AddParameter(conduit.IncidentNetId);
                            databaseCommand.AddParameter(conduit.Conduit);
                            databaseCommand.AddParameter(conduit.EndpointId);
                            databaseCommand.AddParameter(conduit.RxEnabled);
                            databaseCommand.AddParameter(conduit.FlowState);
                            databaseCommand.AddParameter(conduit.Name);
                            databaseCommand.AddParameter(conduit.Flow);
                            databaseCommand.AddParameter(conduit.Type);
                            databaseCommand.ExecuteNonQuery();
                        }
                    }
                }
            } catch (Exception ex) {
                // conduit is known to be non-null here because validation ran before the try
                // block.
                throw new DaoException("Could not updateIncidentNetConduit: " + conduit.ToString(), ex);
            }
        }

        /// <summary>
        /// Removes every row with this incident id and name, duplicates included; a missing pair
        /// deletes nothing.
        /// </summary>
        public void deleteIncidentNetConduit(RemoveIncidentNetConduit conduit) {
            validateConduit(conduit);
            try {
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText =
                            "DELETE FROM incident_net_conduit WHERE incident_net_id = ?  AND name = ? ";
                        command.AddParameter(conduit.IncidentNetId);
                        command.AddParameter(conduit.Name);
                        command.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Unable to delete RemoveIncidentNetConduit: " + conduit.ToString(), ex);
            }
        }

        /// <summary>
        /// Reads the whole table across all incidents; an empty table gives an empty list.
        /// </summary>
        public List<UpdateIncidentNetConduit> findAllConduits() {
            List<UpdateIncidentNetConduit> incidentNetConduitList = new List<UpdateIncidentNetConduit>();
            try {
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand command = connection.CreateCommand()) {
                        command.CommandText = "SELECT * FROM incident_net_conduit";
                        using (IDatabaseReader reader = command.ExecuteQuery()) {
                            while (reader.Read())
                                incidentNetConduitList.Add(new UpdateIncidentNetConduit(reader));
                        }
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Unable to find all conduits", ex);
            }

            return incidentNetConduitList;
        }

        /// <summary>
        /// With IncidentConduitType.ALL no type filter is added; otherwise the enum's name, in the
        /// lower case conduits carry ("video"), is matched against the type column as text.
        /// </summary>
        public List<UpdateIncidentNetConduit> findConduits(string incidentNetId, IncidentConduitType type) {
            if (string.IsNullOrWhiteSpace(incidentNetId)) {
                throw new DaoException("Invalid incidentNetId",
                    new ArgumentNullException("incidentNetId", "incidentNetId is null or blank"));
            }

            List<UpdateIncidentNetConduit> incidentNetConduitList =
                new List<UpdateIncidentNetConduit>();
            try {
                string typeClause = "";
                // This test and the one before binding the type must stay identical, or the
                // statement ends up with a placeholder lacking a value or a value lacking a
                // placeholder.
                if (type != IncidentConduitType.ALL)
                    typeClause = " AND type = ? ";
                string cmd = "SELECT * FROM incident_net_conduit WHERE incident_net_id = ? " + typeClause;
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    PreparedStatement preparedStatement = new PreparedStatement(connection, cmd);
                    // The incident id is bound first to match its placeholder, which comes before
                    // the optional type clause.
                    preparedStatement.AddParameter(incidentNetId);
                    if (type != IncidentConduitType.ALL)
                        preparedStatement.AddParameter(type.ToString().ToLowerInvariant());
                    using (IDatabaseReader databaseReader = preparedStatement.ExecuteQuery()) {
                        while (databaseReader.Read())
                            incidentNetConduitList.Add(new UpdateIncidentNetConduit(databaseReader));
                    }
                }
            } catch (Exception ex) {
                throw new DaoException("Unable to find all conduits", ex);
            }

            return incidentNetConduitList;
        }

        /// <summary>
        /// Both the incident id and the name must be non-blank; the result is null when no row
        /// matches.
        /// </summary>
        public UpdateIncidentNetConduit findConduit(string incidentNetId, string name) {
            if (string.IsNullOrWhiteSpace(incidentNetId))
                throw new DaoException("Invalid incidentNetId",
                    new ArgumentNullException("incidentNetId", "incidentNetId is null or blank"));
            if (string.IsNullOrWhiteSpace(name))
                throw new DaoException("Invalid conduit name",
                    new ArgumentNullException("name", "Parameter name is null or blank"));
            UpdateIncidentNetConduit incidentNetConduit = null;
            try {
                using (IDatabaseConnection connection = db.GetNewConnection()) {
                    using (IDatabaseCommand databaseCommand = connection.CreateCommand()) {
                        databaseCommand.CommandText =
                            "SELECT * FROM incident_net_conduit WHERE incident_net_id = ?  AND name = ? ";
                        databaseCommand.AddParameter(incidentNetId);
                        databaseCommand.AddParameter(name);
                        using (IDatabaseReader databaseReader = databaseCommand.ExecuteQuery()) {
                            // With more than one matching row, the last one read is returned.
                            while (databaseReader.Read())
                                incidentNetConduit = new UpdateIncidentNetConduit(databaseReader);
                        }
                    }
                }
            } catch (Exception ex) {
                throw new DaoException(string.Format("Unable to find Conduit: {0}, {1}.", incidentNetId, name), ex);
            }

            return incidentNetConduit;
        }

        /// <summary>
        /// Binds values in exactly the order createConduitMessageSchema writes its assignments
        /// (IncidentNetId, Conduit, EndpointId, Flow, FlowState, RxEnabled, Name, Type), each under
        /// the same emptiness test. Adding or reordering a field in one method but not the other
        /// shifts every later value into the wrong column.
        /// </summary>
        protected PreparedStatement createConduitMessagePreparedStatement(IDatabaseConnection con, string startSql,
            UpdateIncidentNetConduit conduit) {
            PreparedStatement preparedStatement = new PreparedStatement(con, startSql);
            if (!string.IsNullOrEmpty(conduit.IncidentNetId))
                preparedStatement.AddParameter(conduit.IncidentNetId);
            if (!string.IsNullOrEmpty(conduit.Conduit))
                preparedStatement.AddParameter(conduit.Conduit);
            if (!string.IsNullOrEmpty(conduit.EndpointId))
                preparedStatement.AddParameter(conduit.EndpointId);
            if (!string.IsNullOrEmpty(conduit.Flow))
                preparedStatement.AddParameter(conduit.Flow);
            if (!string.IsNullOrEmpty(conduit.FlowState))
                preparedStatement.AddParameter(conduit.FlowState);
            if (conduit.RxEnabled.HasValue)
                preparedStatement.AddParameter(conduit.RxEnabled.Value);
            if (!string.IsNullOrEmpty(conduit.Name))
                preparedStatement.AddParameter(conduit.Name);
            if (!string.IsNullOrEmpty(conduit.Type))
                preparedStatement.AddParameter(conduit.Type);
            // WHERE values are appended after the SET values because WHERE_STATEMENT sits at the
            // end of the SQL.
            return fillWhere(preparedStatement, conduit);
        }

        /// <summary>
        /// Adds the key pair in WHERE_STATEMENT order: incident id, then name.
        /// </summary>
        protected PreparedStatement fillWhere(PreparedStatement statement, UpdateIncidentNetConduit conduit) {
            statement.AddParameter(conduit.IncidentNetId);
            statement.AddParameter(conduit.Name);
            return statement;
        }

        /// <summary>
        /// Builds the SET part of the UPDATE from only those fields that have values.
        /// </summary>
        protected string createConduitMessageSchema(UpdateIncidentNetConduit conduit) {
            StringBuilder stringBuilder = new StringBuilder(" SET ");
            if (!string.IsNullOrEmpty(conduit.IncidentNetId))
                stringBuilder.Append(SET_INCIDENT_ID);
            if (!string.IsNullOrEmpty(conduit.Conduit)) {
                // " SET " is five characters long, so a length above five means an assignment is
                // already present and the inherited COMMA separator must precede the next one;
                // incident_net_id, always first, never gets one.
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_CONDUIT);
            }

            if (!string.IsNullOrEmpty(conduit.EndpointId)) {
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_ENDPOINT_ID);
            }

            if (!string.IsNullOrEmpty(conduit.Flow)) {
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_FLOW);
            }

            if (!string.IsNullOrEmpty(conduit.FlowState)) {
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_FLOW_STATE);
            }

            // RxEnabled is nullable: null leaves the column out, while false is still written.
            if (conduit.RxEnabled.HasValue) {
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_RX_ENABLED);
            }

            if (!string.IsNullOrEmpty(conduit.Name)) {
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_NAME);
            }

            if (!string.IsNullOrEmpty(conduit.Type)) {
                if (stringBuilder.Length > 5)
                    stringBuilder.Append(COMMA);
                stringBuilder.Append(SET_TYPE);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Rejects a null conduit or a blank IncidentNetId or Name with a DaoException that has no
        /// inner exception; values of only whitespace count as blank.
        /// </summary>
        protected void validateConduit(UpdateIncidentNetConduit conduit) {
            if (conduit == null || string.IsNullOrWhiteSpace(conduit.IncidentNetId) ||
                string.IsNullOrWhiteSpace(conduit.Name))
                throw new DaoException("UpdateIncidentNetConduit is not valid, reason: null, or " +
                                       "IncidentNetId or Name are null or blank");
        }

        /// <summary>
        /// Same rule for the removal message type, which carries the same two key fields.
        /// </summary>
        protected void validateConduit(RemoveIncidentNetConduit conduit) {
            if (conduit == null || string.IsNullOrWhiteSpace(conduit.IncidentNetId) ||
                string.IsNullOrWhiteSpace(conduit.Name))
                throw new DaoException("RemoveIncidentNetConduit is not valid, reason: null, or " +
                                       "IncidentNetId or Name are null or blank");
        }
    }
}
