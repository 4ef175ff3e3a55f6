/*
 * Serves as the single entry point for incident storage: it supplies the CREATE TABLE statements
 * for five incident tables, can drop those same tables, and forwards every read and write to a
 * specialized worker built fresh for each call. Each delegate receives the one IDatabase given to
 * the constructor, so no other state is shared between calls. The only ordering the code relies on
 * is that the tables exist before any delegated call runs. Incidents, members, text messages,
 * files and conduits each go to their own worker class; apart from creating and dropping the
 * schema, this class runs no statements itself.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Worker {
    /// <summary>
    /// Delegates are not cached: each public method constructs its own worker around the shared
    /// database and drops it when the call returns.
    /// </summary>
    internal class IncidentDatabaseWorkerImpl : BaseDatabaseWorker, Data.IIncidentDatabaseWorker {
        /// <summary>
        /// Set once in the constructor and never null afterwards; every delegate worker is handed
        /// this same instance.
        /// </summary>
        private IDatabase db;

        /// <summary>
        /// A null database is reported as a DaoException wrapping ArgumentNullException, the same
        /// exception type used for storage failures.
        /// </summary>
        public IncidentDatabaseWorkerImpl(IDatabase database) {
            if (database == null) {
                throw new DaoException("Argument must not be null",
                    new ArgumentNullException("database", "The IDatabase parameter must not be null."));
            }
            db = database;
        }

        /// <summary>
        /// Only appends statements to the caller's list; nothing runs here, so the caller decides
        /// when and on which connection they execute. Each uses CREATE TABLE IF NOT EXISTS, so
        /// running the list against an existing database leaves existing tables and their rows
        /// untouched.
        /// </summary>
        public void GetTableClasses(List<string> sqlStatements) {
            // incident_net_id is the only declared key among these tables; ON CONFLICT ROLLBACK
            // makes an insert of an existing id fail and roll back instead of adding a row, and
            // WITHOUT ROWID stores the table keyed on that id.
            sqlStatements.Add(
                "create table if not exists incidents(incident_net_id VARCHAR(1000) PRIMARY KEY ON CONFLICT ROLLBACK,"
                + "agency VARCHAR(1000), endpoint_name VARCHAR(1000), incident_name VARCHAR(1000), secured BOOLEAN,"
                + "location VARCHAR(1000), incident_type VARCHAR(1000), creator VARCHAR(1000), conduit_xml VARCHAR(1000))"
                +
                " WITHOUT ROWID;");

            // No key or unique constraint: one row per (incident_net_id, endpointId) pair is kept
            // only by the member worker counting existing rows before it inserts.
            sqlStatements.Add(
                "create table if not exists incident_members(endpointId VARCHAR(1000), incident_net_id VARCHAR(1000), "
                + "inviting_endpoint VARCHAR(1000), selected_channel_id VARCHAR(1000), selected_channel_name VARCHAR(1000), "
                + "destination VARCHAR(1000), dev_control_xml VARCHAR(1000), status VARCHAR(1000) );");

            // time_stamp cannot be null and is filled by SQLite with the insertion time when an
            // insert leaves it out.
            sqlStatements.Add("create table if not exists text_messages("
                              + "time_stamp DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL, "
                              + "agency VARCHAR(1000), endpoint_name VARCHAR(1000), endpointId VARCHAR(1000), "
                              + "incident_net_id VARCHAR(1000), message VARCHAR(1000000) );");

            // Every column but auto_timestamp, including size and time_stamp, is text, so sorting
            // or comparing them works on strings, not numbers or dates. auto_timestamp is filled by
            // SQLite on insert and set by the worker on each update.
            sqlStatements.Add("create table if not exists file_messages("
                              + "id VARCHAR(1000), incident_net_id VARCHAR(1000), "
                              + "title VARCHAR(1000), size VARCHAR(1000), time_stamp VARCHAR(1000), "
                              + "location VARCHAR(1000), state VARCHAR(1000), download_state VARCHAR(1000), "
                              + "status VARCHAR(1000), file_progress VARCHAR(1000), description VARCHAR(1000), "
                              + "endpointId VARCHAR(1000), destination VARCHAR(1000), "
                              + "auto_timestamp DATETIME DEFAULT CURRENT_TIMESTAMP );");

            // No key here either; the conduit worker treats incident_net_id together with name as
            // a row's identity for updates, lookups and deletes.
            sqlStatements.Add("create table if not exists incident_net_conduit(incident_net_id VARCHAR(1000), "
                              + "conduit VARCHAR(1000), endpointId VARCHAR(1000), " + "rx_enabled BOOLEAN,"
                              + "flow_state VARCHAR(1000), name VARCHAR(1000), flow VARCHAR(1000), type VARCHAR(1000) );"
            );
        }

        /// <summary>
        /// Drops the five tables that GetTableClasses creates; the endpoints table that member
        /// queries join against is not dropped. The create statements have to run again before any
        /// other method here can work.
        /// </summary>
        public void cleanUpIncidentTables() {
            db.dropTable("incidents");
            db.dropTable("incident_members");
            db.dropTable("text_messages");
            db.dropTable("file_messages");
            db.dropTable("incident_net_conduit");
        }

        /// <summary>
        /// Removes the incident row and, through the file worker, its file records; member, text
        /// message and conduit rows with the same id are left in place.
        /// </summary>
        public void deleteIncident(Incident incident) {
            new IncidentsDatabaseWorker(db).deleteIncident(incident);
        }

        /// <summary>
        /// Inserts when no row has the incident's id, otherwise updates that row.
        /// </summary>
        public void updateIncident(Incident incident) {
            new IncidentsDatabaseWorker(db).updateIncident(incident);
        }

        /// <summary>
        /// Returns null when no incident has the id; a blank id throws DaoException.
        /// </summary>
        public Incident findIncident(string incidentId) {
            return new IncidentsDatabaseWorker(db).findIncident(incidentId);
        }

        public void updateIncidentMember(IncidentMember incidentMember) {
            new IncidentMemberDatabaseWorker(db).updateIncidentMember(incidentMember);
        }

        public void deleteIncidentMember(RemoveIncidentMember incidentMember) {
            new IncidentMemberDatabaseWorker(db).deleteIncidentMember(incidentMember);
        }

        /// <summary>
        /// A null or empty filter adds no conditions; results only include members whose incident
        /// and endpoint rows both exist.
        /// </summary>
        public List<IncidentMember> findIncidentMembers(string incidentId, EndpointFilter filter,
            EndpointOrderBy orderBy) {
            return new IncidentMemberDatabaseWorker(db).findIncidentMembers(incidentId, filter, orderBy);
        }

        public List<Incident> findIncidentsByMember(string endpointId) {
            return new IncidentsDatabaseWorker(db).findIncidentsByMember(endpointId);
        }

        /// <summary>
        /// Argument order is endpoint first, then incident, matching the member worker's query.
        /// </summary>
        public IncidentMember findIncidentMember(string endpointId, string incidentId) {
            return new IncidentMemberDatabaseWorker(db).findIncidentMember(endpointId, incidentId);
        }

        public List<Incident> getAllIncidents() {
            return new IncidentsDatabaseWorker(db).getAllIncidents();
        }

        public List<TextMessage> findTextMessages(string incidentNetId) {
            return new TextMessageDatabaseWorker(db, incidentNetId).getMessages();
        }

        /// <summary>
        /// The target incident comes from the message's own IncidentNetId, so a null textMessage
        /// fails on that property access before any worker runs.
        /// </summary>
        public void updateTextMessage(TextMessage textMessage) {
            new TextMessageDatabaseWorker(db, textMessage.IncidentNetId).insertMessage(textMessage);
        }

        public void deleteTextMessages(string incidentNetId) {
            new TextMessageDatabaseWorker(db, incidentNetId).deleteMessages();
        }

        public void updateIncidentFile(IncidentFile incidentFile) {
            new FileMessageDatabaseWorker(db).updateFile(incidentFile);
        }

        public void deleteIncidentFile(IncidentFile incidentFile) {
            new FileMessageDatabaseWorker(db).deleteFile(incidentFile);
        }

        public List<IncidentFile> findIncidentFiles(string incidentNetId) {
            return new FileMessageDatabaseWorker(db).getFiles(incidentNetId);
        }

        public IncidentFile findIncidentFile(string uniqueFileId) {
            return new FileMessageDatabaseWorker(db).getFile(uniqueFileId);
        }

        public List<IncidentFile> getAllIncidentFiles() {
            return new FileMessageDatabaseWorker(db).getAllFiles();
        }

        /// <summary>
        /// Writes are keyed by incident id plus conduit name: an existing pair is updated with its
        /// non-empty fields, otherwise all eight columns are inserted.
        /// </summary>
        public void updateIncidentNetConduit(UpdateIncidentNetConduit conduit) {
            new IncidentNetConduitWorker(db).updateIncidentNetConduit(conduit);
        }

        public void deleteIncidentNetConduit(RemoveIncidentNetConduit conduit) {
            new IncidentNetConduitWorker(db).deleteIncidentNetConduit(conduit);
        }

        public List<UpdateIncidentNetConduit> getAllIncidentNetConduits() {
            return new IncidentNetConduitWorker(db).findAllConduits();
        }

        /// <summary>
        /// IncidentConduitType.ALL returns every conduit of the incident regardless of type.
        /// </summary>
        public List<UpdateIncidentNetConduit> findIncidentNetConduits(string incidentNetId, IncidentConduitType type) {
            return new IncidentNetConduitWorker(db).findConduits(incidentNetId, type);
        }

        /// <summary>
        /// Returns null when no conduit of that incident has the name.
        /// </summary>
        public UpdateIncidentNetConduit findIncidentNetConduit(string incidentNetId, string name) {
            return new IncidentNetConduitWorker(db).findConduit(incidentNetId, name);
        }
    }
}
