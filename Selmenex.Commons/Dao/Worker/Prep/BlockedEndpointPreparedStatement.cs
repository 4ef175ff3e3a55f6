/*
 * Builds parameterized INSERT, UPDATE and DELETE statements for the blocked_endpoint table from
 * one TalkgroupEndpoint, with endpointId as the row key. The constructor stores the endpoint, and
 * each public method calls validate first, so no statement is built without an endpointId. For
 * updates, the SET clause text and the parameter list are built by two separate methods. Both
 * methods must apply the same empty-value tests so that placeholders and values line up.
 */
using System;
using System.Text;
using Selmenex.Commons.Http.Message;

namespace Selmenex.Commons.Dao.Worker.Prep
{
    class BlockedEndpointPreparedStatement : IPreparedStatementCreator
    {
        private const String TABLE = "blocked_endpoint";

        /// <summary>
        /// The placeholder order here is the order create adds values: id, name, agency. A null or
        /// empty name or agency is inserted as given.
        /// </summary>
        private static readonly String INSERT_COLUMNS = " (endpointId,endpoint_name,agency ) VALUES (?,?,?)";
        private static readonly String WHERE = " WHERE endpointId = ?";

        private static readonly String SET_ENDPOINT_ID = "endpointId = ?";
        private static readonly String SET_ENDPOINT_NAME = "endpoint_name = ?";
        private static readonly String SET_AGENCY = "agency = ?";

        /// <summary>
        /// Its fields are read each time a statement is built; it is set once in the constructor
        /// and never null.
        /// </summary>
        private TalkgroupEndpoint mEndpoint;

        public BlockedEndpointPreparedStatement(TalkgroupEndpoint tgEndpoint)
        {

            if (tgEndpoint == null)
            {
                throw new DaoException("Invalid TalkgroupEndpoint parameter", new ArgumentNullException("tgEndpoint", "TalkgroupEndpoint parameter may not be null."));
            }

            mEndpoint = tgEndpoint;
        }

        public PreparedStatement create(IDatabaseConnection con)
        {

            validate();

            String sql = "INSERT INTO " + TABLE + INSERT_COLUMNS;

            PreparedStatement st = new PreparedStatement(con, sql);

            st.AddParameter(mEndpoint.EndpointId);
            st.AddParameter(mEndpoint.EndpointName);
            st.AddParameter(mEndpoint.Agency);

            return st;
        }

        public PreparedStatement update(IDatabaseConnection con)
        {

            validate();

            // The SQL text is finished before any value is added. createUpdateEndpointSchema
            // decides which SET placeholders exist, and createUpdatePreparedStatement must add
            // values for exactly those, followed by the WHERE value.
            return createUpdatePreparedStatement(con, "UPDATE " + TABLE + createUpdateEndpointSchema() + WHERE);
        }

        public PreparedStatement delete(IDatabaseConnection con)
        {

            validate();

            String sql = "DELETE FROM " + TABLE + WHERE;

            PreparedStatement st = new PreparedStatement(con, sql);

            return fillWhere(st);
        }

        protected PreparedStatement createUpdatePreparedStatement(IDatabaseConnection con, String startSql)
        {

            PreparedStatement st = new PreparedStatement(con, startSql);

            st.AddParameter(mEndpoint.EndpointId);

            // This is the same null-or-empty test as in createUpdateEndpointSchema; if the two
            // differ, values shift against placeholders. Example: name "North" and agency "" give
            // " SET endpointId = ?,endpoint_name = ? WHERE endpointId = ?" with the values id,
            // "North", id.
            if (mEndpoint.EndpointName != null && !mEndpoint.EndpointName.Equals(""))
            {
                st.AddParameter(mEndpoint.EndpointName);
            }

            if (mEndpoint.Agency != null && !mEndpoint.Agency.Equals(""))
            {
                st.AddParameter(mEndpoint.Agency);
            }

            return fillWhere(st);
        }

        /// <summary>
        /// endpointId is always set, to the same value the WHERE matches. Name and agency are only
        /// included when non-empty, so an update never blanks them.
        /// </summary>
        protected String createUpdateEndpointSchema()
        {

            StringBuilder sql = new StringBuilder(" SET ");

            sql.Append(SET_ENDPOINT_ID);

            if (mEndpoint.EndpointName != null && !mEndpoint.EndpointName.Equals(""))
            {
                sql.Append(",");
                sql.Append(SET_ENDPOINT_NAME);
            }

            if (mEndpoint.Agency != null && !mEndpoint.Agency.Equals(""))
            {
                sql.Append(",");
                sql.Append(SET_AGENCY);
            }

            return sql.ToString();
        }

        /// <summary>
        /// Supplies the value for the single WHERE placeholder; update and delete both call it
        /// last.
        /// </summary>
        protected PreparedStatement fillWhere(PreparedStatement statement)
        {
            statement.AddParameter(mEndpoint.EndpointId);

            return statement;
        }

        /// <summary>
        /// Only the key is checked; name and agency may be null.
        /// </summary>
        protected void validate()
        {
            if (String.IsNullOrWhiteSpace(mEndpoint.EndpointId))
            {
                throw new DaoException("Missing Primary key: 'endpointId' for type TalkgroupEndpoint");
            }
        }
    }
}
