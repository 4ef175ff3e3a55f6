/*
 * Builds parameterized INSERT, UPDATE and DELETE statements for the talkgroup_endpoint table,
 * where a row is identified by the talkgroup name together with the endpoint's endpointId. Column
 * and clause text come from BaseDatabaseWorker helpers when the static fields are initialized. The
 * constructor rejects a blank talkgroup name or a null endpoint, and each public method calls
 * validate before building SQL. The update SET text and its parameter list are assembled
 * separately and rely on identical empty-value tests to stay aligned.
 */
using Selmenex.Commons.Dao.Worker;
using Selmenex.Commons.Http.Message;
using System;
using System.Text;

namespace Selmenex.Commons.Dao.Worker.Prep
{
    class TalkgroupEndpointPreparedStatement : IPreparedStatementCreator
    {
        private static readonly String TABLE = "talkgroup_endpoint";
        /// <summary>
        /// There are four placeholders, which create fills in the order talkgroup name, endpointId,
        /// endpoint name, agency.
        /// </summary>
        private static readonly String INSERT_COLUMNS = " (" + BaseDatabaseWorker.key("talkgroup_name") + "," + BaseDatabaseWorker.key("endpointId") + "," + BaseDatabaseWorker.key("endpoint_name") + "," + BaseDatabaseWorker.key("agency") + ") VALUES (?,?,?,?)";
        /// <summary>
        /// The WHERE has two conditions, talkgroup_name then endpointId; fillWhere supplies its
        /// values in that same order.
        /// </summary>
        private static readonly String WHERE = " WHERE " + BaseDatabaseWorker.where("talkgroup_name") + " AND " + BaseDatabaseWorker.where("endpointId");

        private static readonly String SET_TALKGROUP_NAME = BaseDatabaseWorker.setKey("talkgroup_name");
        private static readonly String SET_ENDPOINT_ID = BaseDatabaseWorker.setKey("endpointId");
        private static readonly String SET_ENDPOINT_NAME = BaseDatabaseWorker.setKey("endpoint_name");
        private static readonly String SET_AGENCY = BaseDatabaseWorker.setKey("agency");

        private String mTalkgroupName;
        private TalkgroupEndpoint mEndpoint;

        public TalkgroupEndpointPreparedStatement(String talkgroupName, TalkgroupEndpoint tgEndpoint)
        {

            // Trim().Length == 0 rejects whitespace-only names, the same rule validate applies
            // with IsNullOrWhiteSpace.
            if (talkgroupName == null || talkgroupName.Trim().Length == 0)
            {
                throw new DaoException("Invalid TalkgroupName parameter", new ArgumentNullException("TalkgroupName", "TalkgroupName parameter may not be null or blank."));
            }

            if (tgEndpoint == null)
            {
                throw new DaoException("Invalid TalkgroupEndpoint parameter", new ArgumentNullException("tgEndpoint", "TalkgroupEndpoint parameter may not be null."));
            }

            mTalkgroupName = talkgroupName;
            mEndpoint = tgEndpoint;
        }

        public PreparedStatement create(IDatabaseConnection con)
        {

            validate();

            String sql = "INSERT INTO " + TABLE + INSERT_COLUMNS;

            PreparedStatement st = new PreparedStatement(con, sql);

            st.AddParameter(mTalkgroupName);
            st.AddParameter(mEndpoint.EndpointId);
            st.AddParameter(mEndpoint.EndpointName);
            st.AddParameter(mEndpoint.Agency);

            return st;
        }

        public PreparedStatement update(IDatabaseConnection con)
        {

            validate();

            // The SET text is built before any value is added. The values must then follow it
            // exactly, with the two WHERE values last.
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

            // Values follow the SET order: talkgroup name and endpointId always, then name and
            // agency only when non-empty, then the two WHERE values. Example: name "" and agency
            // "Fire" give SET talkgroup_name, endpointId, agency, with the values tg, id, "Fire",
            // tg, id.
            st.AddParameter(mTalkgroupName);
            st.AddParameter(mEndpoint.EndpointId);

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

        protected String createUpdateEndpointSchema()
        {

            StringBuilder sql = new StringBuilder(" SET ");

            // talkgroup_name and endpointId are rewritten with the same values the WHERE matches,
            // so the key does not change. An empty name or agency leaves its column untouched.
            sql.Append(SET_TALKGROUP_NAME);

            sql.Append(",");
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
        /// Used last by both update and delete, so these two values always fill the final two
        /// placeholders.
        /// </summary>
        protected PreparedStatement fillWhere(PreparedStatement statement)
        {
            statement.AddParameter(mTalkgroupName);
            statement.AddParameter(mEndpoint.EndpointId);
            return statement;
        }

        /// <summary>
        /// Runs before every statement. A blank endpointId is only caught here, not in the
        /// constructor, so an endpoint built with just some fields still constructs but cannot
        /// yield a statement without its key.
        /// </summary>
        protected void validate()
        {
            if (String.IsNullOrWhiteSpace(mTalkgroupName))
            {
                throw new DaoException("Missing Primary key: 'talkgroupName' for type TalkgroupEndpoint in Talkgroup " + mTalkgroupName);
            }

            if (String.IsNullOrWhiteSpace(mEndpoint.EndpointId))
            {
                throw new DaoException("Missing Primary key: 'endpointId' for type TalkgroupEndpoint in Talkgroup " + mTalkgroupName);
            }
        }
    }
}
