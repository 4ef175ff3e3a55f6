/*
 * Stores, lists and deletes rows of the text_messages table for one incident. The incident id
 * given to the constructor scopes getMessages and deleteMessages and is checked only when they
 * run, so a worker built with a blank id can still insert. insertMessage instead takes the
 * incident from each message, so it can write rows for any incident.
 */
using Selmenex.Commons.Data;
using System;
using System.Collections.Generic;

namespace Selmenex.Commons.Dao.Worker
{
    class TextMessageDatabaseWorker : BaseDatabaseWorker
    {

        /** Our incident netId */
        private String mIncidentNetId;

        /** The database */
        private IDatabase db;

        /// <summary>
        /// Constructor
        /// </summary>
        public TextMessageDatabaseWorker(IDatabase database, String incidentNetId)
        {
            // validate params
            if (database == null)
            {
                throw new DaoException("Null database parameter", new ArgumentNullException("database", "Database cannot be null"));
            }

            // The incident id is stored unchecked; validateIncidentId rejects a blank one later.
            this.mIncidentNetId = incidentNetId;
            this.db = database;
        }

        /// <summary>
        /// Inserts a text message
        /// </summary>
        public void insertMessage(TextMessage message)
        {

            if (message == null)
            {
                throw new DaoException("null TextMessage parameter", new ArgumentNullException("message", "message parameter may not be null"));
            }

            // Only the source endpoint id and the incident id are required; agency, endpoint name
            // and message text may be null and are inserted as given.
            if (string.IsNullOrWhiteSpace(message.SourceEndpointId))
            {
                throw new DaoException("invalid key value: SourceEndpointId", new ArgumentException("SourceEndpointId", "SourceEndpointId may not be null or blank"));
            }

            if (string.IsNullOrWhiteSpace(message.IncidentNetId))
            {
                throw new DaoException("invalid key value: IncidentNetId", new ArgumentException("IncidentNetId", "IncidentNetId may not be null or blank"));
            }

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        // time_stamp, which getMessages orders by, is not among the inserted
                        // columns. The five values are added in the column order listed here.
                        command.CommandText = "INSERT INTO text_messages (agency, endpoint_name, endpointId, incident_net_id, message ) VALUES (?,?,?,?,?)";

                        command.AddParameter(message.SourceAgency);
                        command.AddParameter(message.SourceEndpointName);
                        command.AddParameter(message.SourceEndpointId);
                        command.AddParameter(message.IncidentNetId);
                        command.AddParameter(message.Message);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Couldn't insert message " + message + " into DB", e);
            }
        }

        /// <summary>
        /// Deletes all the text messages for our incident
        /// </summary>
        public void deleteMessages()
        {

            // Throws before opening a connection if the stored incident id is blank.
            validateIncidentId();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {
                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        // Removes every message of this incident; rows of other incidents are
                        // untouched.
                        command.CommandText = "DELETE FROM text_messages WHERE incident_net_id = ?";
                        command.AddParameter(mIncidentNetId);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Couldn't get text messages for: " + mIncidentNetId, e);
            }
        } // !deleteMessages

        /// <summary>
        /// Fetches all the text messages for our incident
        /// </summary>
        public List<TextMessage> getMessages()
        {

            validateIncidentId();

            List<TextMessage> returnList = new List<TextMessage>();

            try
            {
                using (IDatabaseConnection con = db.GetNewConnection())
                {

                    using (IDatabaseCommand command = con.CreateCommand())
                    {
                        // Returns messages oldest first by time_stamp; an incident with no
                        // messages yields an empty list.
                        command.CommandText = "SELECT * FROM text_messages WHERE incident_net_id = ? ORDER BY time_stamp ASC";
                        command.AddParameter(mIncidentNetId);

                        using (IDatabaseReader st = command.ExecuteQuery())
                        {
                            while (st.Read())
                            {
                                returnList.Add(new TextMessage(st));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DaoException("Couldn't get text messages for: " + mIncidentNetId, e);
            }

            return returnList;
        }

        /// <summary>
        /// Guards the two methods that filter by the constructor's incident id; a whitespace-only
        /// id counts as blank.
        /// </summary>
        private void validateIncidentId()
        {

            if (mIncidentNetId == null || mIncidentNetId.Trim().Length == 0)
            {
                throw new DaoException("Invalid IncidentNetId passed into constructor", new InvalidOperationException("You must pass a valid IncidentNetId into the constructor to successfully call getMessages or deleteMessages"));
            }
        }

    } // !TextMessageDatabaseWorker
}
