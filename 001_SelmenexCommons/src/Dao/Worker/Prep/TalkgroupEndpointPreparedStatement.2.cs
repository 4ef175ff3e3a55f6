using System;
using System.Text;
using Selmenex.Commons.Http.Message;

namespace Selmenex.Commons.Dao.Worker.Prep {
	/// <summary>
	/// Builds statements for one talkgroup_endpoint row, keyed by the pair (endpointId,
	/// talkgroup_name). The talkgroup name comes from the caller, not from the endpoint.
	/// </summary>
	internal class TalkgroupEndpointPreparedStatement : IPreparedStatementCreator {
		private const string INSERT_COLUMNS = " (talkgroup_name,endpointId,endpoint_name,agency ) VALUES (?,?,?,?)";

		private const string WHERE = " WHERE endpointId = ? AND talkgroup_name = ?";
		private const string SET_ENDPOINT_ID = "endpointId = ?";
		private const string SET_ENDPOINT_NAME = "endpoint_name = ?";
		private const string SET_AGENCY = "agency = ?";

		private readonly TalkgroupEndpoint mEndpoint;
		private readonly String mTalkgroupName;

		/// <summary>
		/// Argument errors are wrapped in DaoException so callers only need to handle one exception
		/// type.
		/// </summary>
		public TalkgroupEndpointPreparedStatement(string talkgroupName, TalkgroupEndpoint endpoint) {
			if (endpoint == null) {
				throw new DaoException("endpoint is null", new ArgumentNullException("endpoint", "The endpoint parameter must not be null."));
			}

			if (String.IsNullOrWhiteSpace(talkgroupName)) {
				throw new DaoException("invalid talkgroupName", new ArgumentNullException("talkgroupName", "The talkgroupName parameter must not be null or blank."));
			}

			mEndpoint = endpoint;
			mTalkgroupName = talkgroupName;
		}

		public PreparedStatement create(IDatabaseConnection con) {
			validate();

			string sql = "INSERT INTO talkgroup_endpoint" + INSERT_COLUMNS;
			PreparedStatement statement = new PreparedStatement(con, sql);

			// The talkgroup name comes first here because it is first in INSERT_COLUMNS.
			statement.AddParameter(mTalkgroupName);
			statement.AddParameter(mEndpoint.EndpointId);
			statement.AddParameter(mEndpoint.EndpointName);
			statement.AddParameter(mEndpoint.Agency);

			return statement;
		}

		public PreparedStatement update(IDatabaseConnection con) {
			validate();
			return createUpdatePreparedStatement(con, "UPDATE talkgroup_endpoint" + createUpdateEndpointSchema() + WHERE);
		}

		public PreparedStatement delete(IDatabaseConnection con) {
			validate();

			string sql = "DELETE FROM talkgroup_endpoint" + WHERE;
			PreparedStatement statement = new PreparedStatement(con, sql);
			return fillWhere(statement);
		}


		/// <summary>
		/// Must mirror createUpdateEndpointSchema. Empty name or agency values are skipped, so
		/// those columns stay unchanged.
		/// </summary>
		protected PreparedStatement createUpdatePreparedStatement(IDatabaseConnection con, string startSql) {
			PreparedStatement statement = new PreparedStatement(con, startSql);
			statement.AddParameter(mEndpoint.EndpointId);

			if (String.IsNullOrEmpty(mEndpoint.EndpointName) == false) {
				statement.AddParameter(mEndpoint.EndpointName);
			}

			if (String.IsNullOrEmpty(mEndpoint.Agency) == false) {
				statement.AddParameter(mEndpoint.Agency);
			}

			return fillWhere(statement);
		}

		protected string createUpdateEndpointSchema() {
			StringBuilder set = new StringBuilder(" SET ");
			set.Append(SET_ENDPOINT_ID);

			if (String.IsNullOrEmpty(mEndpoint.EndpointName) == false) {
				set.Append(",");
				set.Append(SET_ENDPOINT_NAME);
			}

			if (String.IsNullOrEmpty(mEndpoint.Agency) == false) {
				set.Append(",");
				set.Append(SET_AGENCY);
			}

			return set.ToString();
		}

		/// <summary>
		/// Binds the key in WHERE order: endpointId first, then talkgroup_name.
		/// </summary>
		protected PreparedStatement fillWhere(PreparedStatement statement) {
			statement.AddParameter(mEndpoint.EndpointId);
			statement.AddParameter(mTalkgroupName);

			return statement;
		}

		/// <summary>
		/// Whitespace-only keys are rejected, not just null or empty ones.
		/// </summary>
		protected void validate() {
			if (String.IsNullOrWhiteSpace(mEndpoint.EndpointId)) {
				throw new DaoException("Missing Primary key: 'endpointId' for type TalkgroupEndpoint");
			}

			if (String.IsNullOrWhiteSpace(mTalkgroupName)) {
				throw new DaoException("Missing primary key: 'talkgroupName' for type TalkgorupEndpoint");
			}
		}

	}
}
