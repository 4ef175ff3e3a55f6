/*
 * Stores IncidentFile records in the file_messages table: updateFile inserts a full row or updates
 * only the fields that hold a value, and the other public methods read or delete rows by file id
 * or incident_net_id. For an update, createFileMessageSchema writes the SET list and
 * createFileMessagePreparedStatement binds its values, applying the same emptiness tests in the
 * same column order, and fillWhere binds the id for the trailing WHERE. Changing any one of the
 * three without the others shifts values onto the wrong columns. Each public method opens and
 * disposes its own connection, and failures are rethrown as DaoException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selmenex.Commons.Data;


namespace Selmenex.Commons.Dao.Worker
{
    public class FileMessageDatabaseWorker : BaseDatabaseWorker
    {
        private IDatabase db;

        /// <summary>
        /// Placeholder suffix appended to column names; WHERE_STATEMENT turns it into the id
        /// condition used by update, delete and the single-file lookup.
        /// </summary>
        private const string QUESTION = " = ?";

        /// <summary>
        /// Used to complete the sql search query statement
        /// </summary>
        private const string WHERE_STATEMENT = " WHERE id" + QUESTION;

        /// <summary>
        /// Variables used to build prepared statements
        /// </summary>
        private const string SET_IDENTIFIER = "id = ?";
        private const string SET_INCIDENT_ID = "incident_net_id = ?";
        private const string SET_TITLE = "title = ?";
        private const string SET_SIZE = "size = ?";
        private const string SET_TIMESTAMP = "time_stamp = ?";
        private const string SET_LOCATION = "location = ?";
        private const string SET_DL_STATE = "download_state = ?";
        private const string SET_STATUS = "status = ?";
        private const string SET_STATE = "state = ?";
        private const string SET_PROGRESS = "file_progress = ?";
        private const string SET_DESCRIPTION = "description = ?";
        private const string SET_ENDPOINT_ID = "endpointId = ?";
        private const string SET_DESTINATION = "destination = ?";
        /// <summary>
        /// auto_timestamp is the one SET item that is always written, with the current UTC time,
        /// whichever other fields are empty.
        /// </summary>
        private const string SET_AUTO_TIMESTAMP = "auto_timestamp = ?";

        /// <summary>
        /// Thirteen columns and thirteen placeholders, bound in this same order by updateFile's
        /// insert branch; auto_timestamp is not among them, so only updates write it.
        /// </summary>
        private const string INSERT_COLUMNS = " (id, incident_net_id, title, size, time_stamp, location, download_state, status, state, file_progress, description, endpointId, destination ) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?)";

        /// <summary>
        /// Construct a new database worker
        /// </summary>
        /// <param name="database"></param>
        public FileMessageDatabaseWorker(IDatabase database)
        {
            // A null database is reported as DaoException with the ArgumentNullException as its
            // inner exception, where the endpoint worker throws the ArgumentNullException itself.
            if (database == null)
            {
                throw new DaoException("Argument must not be null", new ArgumentNullException("database", "The IDatabase parameter must not be null."));
            }
            this.db = database;
        }

        /// <summary>
        /// Update the stored file or write it if it does not exist yet.
        /// </summary>
        /// <param name="incidentFile"></param>
        public void updateFile(IncidentFile incidentFile)
        {
            // Runs before the try, so a null file or blank id fails with its own DaoException;
            // past this point Identifier is non-blank and the ToString call in the catch has an
            // object to work on.
            validateConduit(incidentFile);

            try
            {
                bool recordExists;
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        statement.CommandText = "SELECT count(*) FROM file_messages WHERE id" + QUESTION;
                        statement.AddParameter(incidentFile.Identifier);
                        object rowCount = statement.ExecuteScalar();

                        // Only a boxed long above zero counts as existing; a null result or any
                        // other numeric type counts as no row and sends the file down the insert
                        // path.
                        recordExists = (rowCount is long) && ((long)rowCount) > 0;
                    }

                    // With a row present, only fields that hold a value are rewritten, so stored
                    // values for fields that are empty, MinValue or UNKNOWN are kept and an update
                    // never writes an empty value over a stored one.
                    if (recordExists)
                    {
                        // The SET list and its parameters are built from the same emptiness
                        // checks, so each placeholder gets one value and the id in the WHERE
                        // clause is bound last.
                        var statement = createFileMessagePreparedStatement(con,
                                @"UPDATE file_messages" + createFileMessageSchema(incidentFile) + WHERE_STATEMENT, incidentFile);

                        statement.ExecuteNonQuery();
                    }
                    else
                    {
                        // The statement is long, so we split up the constant "INSERT" statement and everything else
                        var insert = @"INSERT INTO file_messages" + INSERT_COLUMNS;
                        // Unlike the update path, every field is bound even when empty, so an
                        // insert stores whatever the object holds, with both enum fields stored as
                        // their names.
                        var st = new PreparedStatement(con, insert);
                        st.AddParameter(incidentFile.Identifier);
                        st.AddParameter(incidentFile.IncidentId);
                        st.AddParameter(incidentFile.Title);
                        st.AddParameter(incidentFile.Size);
                        st.AddParameter(incidentFile.Timestamp);
                        st.AddParameter(incidentFile.Location);
                        st.AddParameter(incidentFile.DownloadState.ToString());
                        st.AddParameter(incidentFile.Status);
                        st.AddParameter(incidentFile.State.ToString());
                        st.AddParameter(incidentFile.Progress);
                        st.AddParameter(incidentFile.Description);
                        st.AddParameter(incidentFile.SourceEndpointId);
                        st.AddParameter(incidentFile.Destination);

                        st.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Could not updateIncidentFile: " + incidentFile.ToString(), se);
            }
        }

        /// <summary>
        /// Delete a stored file
        /// </summary>
        /// <param name="incidentFile"></param>
        public void deleteFile(IncidentFile incidentFile)
        {
            validateConduit(incidentFile);

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        // Removes every row whose id matches; the affected-row count is not
                        // checked, so an id that is not stored goes unreported.
                        statement.CommandText = @"DELETE FROM file_messages" + WHERE_STATEMENT;

                        statement.AddParameter(incidentFile.Identifier);
                        statement.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Could not delete: " + incidentFile.Identifier, se);
            }
        }

        /// <summary>
        /// Get all the files from the table with a matching incidenId
        /// </summary>
        /// <param name="incidentNetId"></param>
        /// <returns></returns>
        public List<IncidentFile> getFiles(string incidentNetId)
        {
            // Whitespace-only ids are rejected as well as null and empty ones, before any
            // connection is opened.
            if (string.IsNullOrWhiteSpace(incidentNetId))
            {
                throw new DaoException("incidentNetId is null or blank.", new ArgumentException("incidentNetId", "Missing Identifier"));
            }

            List<IncidentFile> files = new List<IncidentFile>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        statement.CommandText = @"SELECT * FROM file_messages WHERE incident_net_id" + QUESTION;
                        statement.AddParameter(incidentNetId);

                        using (IDatabaseReader set = statement.ExecuteQuery())
                        {
                            // One IncidentFile per matching row; an incident with no stored files
                            // yields an empty list, not null.
                            while (set.Read())
                            {
                                IncidentFile incidentFile = new IncidentFile(set);
                                files.Add(incidentFile);
                            }
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Problem getting files for: " + incidentNetId, se);
            }

            return files;
        }

        /// <summary>
        /// Get a single file
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public IncidentFile getFile(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                throw new DaoException("identifier is null or blank.", new ArgumentException("identifier", "Missing Identifier"));
            }

            IncidentFile incidentFile = null;
            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        statement.CommandText = @"SELECT * FROM file_messages" + WHERE_STATEMENT;
                        statement.AddParameter(identifier);

                        using (IDatabaseReader set = statement.ExecuteQuery())
                        {
                            // If several rows share the id, the last one read is returned; with
                            // none, incidentFile stays null and null is returned.
                            while (set.Read())
                            {
                                incidentFile = new IncidentFile(set);
                            }
                        }
                    }
                }
            }

            catch (Exception se)
            {
                throw new DaoException("Unable to get file: " + identifier, se);
            }

            return incidentFile;
        }

        /// <summary>
        /// Get all the files from the file message table
        /// </summary>
        /// <returns></returns>
        public List<IncidentFile> getAllFiles()
        {
            List<IncidentFile> files = new List<IncidentFile>();
            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        // No filter or ordering, so the list holds every stored file in whatever
                        // order the database returns them.
                        statement.CommandText = @"SELECT * FROM file_messages";
                        using (IDatabaseReader set = statement.ExecuteQuery())
                        {
                            while (set.Read())
                            {
                                IncidentFile incidentFile = new IncidentFile(set);
                                files.Add(incidentFile);
                            }
                        }
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Problem getting all incident files", se);
            }

            return files;
        }

        /// <summary>
        /// Delete all the saved files for a given incident
        /// </summary>
        /// <param name="incidentNetId"></param>
        public void deleteAllFiles(string incidentNetId)
        {
            // Removes every file row for the incident in one statement; a blank id is refused
            // before any SQL is built.
            if (string.IsNullOrWhiteSpace(incidentNetId))
            {
                throw new DaoException("Invalid incidentNetId parameter", new ArgumentNullException("incidentNetId", "parameter incidentNetId may not be null or blank."));
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand statement = con.CreateCommand())
                    {
                        statement.CommandText = @"DELETE FROM file_messages WHERE incident_net_id" + QUESTION;

                        statement.AddParameter(incidentNetId);
                        statement.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception se)
            {
                throw new DaoException("Unable to delete all files for: " + incidentNetId, se);
            }
        }


        /// <summary>
        /// Checks the validity of an IncidentFile object
        /// </summary>
        /// <param name="incidentFile"></param>
        protected void validateConduit(IncidentFile incidentFile)
        {
            // Only the object and its Identifier are checked; other fields may be empty, which
            // updateFile handles by leaving them out of the update. A non-blank Identifier is also
            // non-empty, so the id item always appears in the SET list.
            if (incidentFile == null)
            {
                throw new DaoException("IncidentFile is not valid, reason: null", new ArgumentNullException("incidentFile"));
            }
            if (String.IsNullOrWhiteSpace(incidentFile.Identifier))
            {
                throw new DaoException("IncidentFile is not value, reason: ID is null or empty", new ArgumentException("incidentFile"));
            }
        }

        // Use preparedStatements for all queries. 
        protected PreparedStatement createFileMessagePreparedStatement(IDatabaseConnection con, string startSql, IncidentFile incidentFile)
        {
            PreparedStatement statement = new PreparedStatement(con, startSql);
            // The current UTC time is bound first because createFileMessageSchema always opens the
            // SET list with auto_timestamp.
            statement.AddParameter(DateTime.UtcNow);

            // These tests match createFileMessageSchema's, so each value has its placeholder.
            if (!String.IsNullOrEmpty(incidentFile.Identifier))
            {
                statement.AddParameter(incidentFile.Identifier);
            }
            if (!String.IsNullOrEmpty(incidentFile.IncidentId))
            {
                statement.AddParameter(incidentFile.IncidentId);
            }
            if (!String.IsNullOrEmpty(incidentFile.Title))
            {
                statement.AddParameter(incidentFile.Title);
            }
            if (!String.IsNullOrEmpty(incidentFile.Size))
            {
                statement.AddParameter(incidentFile.Size);
            }
            // DateTime.MinValue marks an unset timestamp, so it is left out here just as it is in
            // the schema.
            if (incidentFile.Timestamp != DateTime.MinValue)
            {
                statement.AddParameter(incidentFile.Timestamp);
            }
            if (!String.IsNullOrEmpty(incidentFile.Location))
            {
                statement.AddParameter(incidentFile.Location);
            }
            // UNKNOWN states are left out; any other value is bound as the enum's name.
            if (incidentFile.DownloadState != IncidentFile.EDownloadState.UNKNOWN)
            {
                statement.AddParameter(incidentFile.DownloadState.ToString());
            }
            if (!String.IsNullOrEmpty(incidentFile.Status))
            {
                statement.AddParameter(incidentFile.Status);
            }
            if (incidentFile.State != IncidentFile.EState.UNKNOWN)
            {
                statement.AddParameter(incidentFile.State.ToString());
            }
            if (!String.IsNullOrEmpty(incidentFile.Progress))
            {
                statement.AddParameter(incidentFile.Progress);
            }
            if (!String.IsNullOrEmpty(incidentFile.Description))
            {
                statement.AddParameter(incidentFile.Description);
            }
            if (!String.IsNullOrEmpty(incidentFile.SourceEndpointId))
            {
                statement.AddParameter(incidentFile.SourceEndpointId);
            }
            if (!String.IsNullOrEmpty(incidentFile.Destination))
            {
                statement.AddParameter(incidentFile.Destination);
            }

            // fillWhere adds the id last, for the WHERE id = ? that updateFile appends after the
            // SET list. Example: a file with only Identifier "f1" and Title "T" set, Timestamp at
            // MinValue and both states UNKNOWN, gives SET auto_timestamp, id, title and the values
            // UtcNow, "f1", "T", "f1".
            return fillWhere(statement, incidentFile);
        }

        // Generate a string with placeholders.
        protected string createFileMessageSchema(IncidentFile incidentFile)
        {
            // Builds only the SET part; updateFile puts the table name before it and the WHERE
            // after it. auto_timestamp always comes first, so each optional item is preceded by
            // COMMA and the list never starts with a separator.
            StringBuilder builder = new StringBuilder(" SET ");

            // auto_timestamp
            builder.Append(SET_AUTO_TIMESTAMP);

            // id
            if (!String.IsNullOrEmpty(incidentFile.Identifier))
            {
                builder.Append(COMMA);
                builder.Append(SET_IDENTIFIER);
            }

            // incident_net_id
            if (!String.IsNullOrEmpty(incidentFile.IncidentId))
            {
                builder.Append(COMMA);
                builder.Append(SET_INCIDENT_ID);
            }

            // title
            if (!String.IsNullOrEmpty(incidentFile.Title))
            {
                builder.Append(COMMA);
                builder.Append(SET_TITLE);
            }

            // size
            if (!String.IsNullOrEmpty(incidentFile.Size))
            {
                builder.Append(COMMA);
                builder.Append(SET_SIZE);
            }

            // time_stamp uses the same MinValue test as the binding side.
            if (incidentFile.Timestamp != DateTime.MinValue)
            {
                builder.Append(COMMA);
                builder.Append(SET_TIMESTAMP);
            }

            // location
            if (!String.IsNullOrEmpty(incidentFile.Location))
            {
                builder.Append(COMMA);
                builder.Append(SET_LOCATION);
            }

            //download_state
            if (incidentFile.DownloadState != IncidentFile.EDownloadState.UNKNOWN)
            {
                builder.Append(COMMA);
                builder.Append(SET_DL_STATE);
            }

            // status
            if (!String.IsNullOrEmpty(incidentFile.Status))
            {
                builder.Append(COMMA);
                builder.Append(SET_STATUS);
            }

            // state
            if (incidentFile.State != IncidentFile.EState.UNKNOWN)
            {
                builder.Append(COMMA);
                builder.Append(SET_STATE);
            }

            // progress
            if (!String.IsNullOrEmpty(incidentFile.Progress))
            {
                builder.Append(COMMA);
                builder.Append(SET_PROGRESS);
            }

            // description
            if (!String.IsNullOrEmpty(incidentFile.Description))
            {
                builder.Append(COMMA);
                builder.Append(SET_DESCRIPTION);
            }

            // endpointId and destination close the list, in the same order as the last two
            // optional bindings.
            if (!String.IsNullOrEmpty(incidentFile.SourceEndpointId))
            {
                builder.Append(COMMA);
                builder.Append(SET_ENDPOINT_ID);
            }

            if (!String.IsNullOrEmpty(incidentFile.Destination))
            {
                builder.Append(COMMA);
                builder.Append(SET_DESTINATION);
            }

            return builder.ToString();
        }

        // Fill in the x parts of the statement formatted "WHERE x = ?"
        protected PreparedStatement fillWhere(PreparedStatement statement, IncidentFile incidentFile)
        {
            try
            {
                // Binds the identifier for the trailing WHERE id = ?; a failure becomes a
                // DaoException, which updateFile's catch then wraps again with the file's
                // ToString.
                statement.AddParameter(incidentFile.Identifier);
            }
            catch (Exception e)
            {
                throw new DaoException("Trouble filling where statement for IncidentFileMessage", e);
            }

            return statement;
        }
    }
}
