/*
 * Builds parameterised INSERT, UPDATE and DELETE statements against the endpoints table for one
 * Endpoint. Inserts bind all fifteen columns, turning UNKNOWN enums and invalid locations into
 * NULL and nullable flags into 1, 0 or NULL. Updates are built in two matching passes:
 * createUpdateEndpointSchema writes a SET clause naming only the columns that hold a value, and
 * createUpdatePreparedStatement binds the same values in the same order before fillWhere adds the
 * key. Each public builder first calls validate, so a null EndpointId is refused.
 */
using System;
using System.Text;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Dao.Worker.Prep {
	sealed class EndpointPreparedStatement : IPreparedStatementCreator {
		/// <summary>
		/// The fifteen columns and placeholders must stay in the order in which create binds its
		/// parameters.
		/// </summary>
		public static readonly String INSERT_COLUMNS = " (endpointId,agency,endpoint_name,status,iconIndex,secured,controllable,type,capability,group_id,group_name,location,comm_name_list,talkgroup_enabled,do_not_disturb ) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

		private static readonly String WHERE = " WHERE endpointId = ?";
		private static readonly String SET_ENDPOINT_ID = "endpointId = ?";
		private static readonly String SET_NAME = "endpoint_name = ?";
		private static readonly String SET_AGENCY = "agency = ?";
		private static readonly String SET_STATUS = "status = ?";
		private static readonly String SET_ICON_INDEX = "iconIndex = ?";
		private static readonly String SET_SECURED = "secured = ?";
		private static readonly String SET_CONTROLLABLE = "controllable = ?";
		private static readonly String SET_TYPE = "type = ?";
		private static readonly String SET_CAPABILITY = "capability = ?";
		private static readonly String SET_GROUP_ID = "group_id = ?";
		private static readonly String SET_GROUP_NAME = "group_name = ?";
		private static readonly String SET_LOCATION = "location = ?";
		private static readonly String SET_COMM_NAME_LIST = "comm_name_list = ?";
		private static readonly String SET_TALKGROUP_ENABLED = "talkgroup_enabled = ?";
		private static readonly String SET_DO_NOT_DISTURB = "do_not_disturb = ?";


		/// <summary>
		/// The endpoint whose values every statement binds. It is read when each builder runs, so
		/// changes made to it before a call show up in that statement.
		/// </summary>
		readonly Endpoint mEndpoint;


		public EndpointPreparedStatement(Endpoint endpoint) {
			if (endpoint == null) {
				throw new ArgumentNullException("endpoint");
			}

			mEndpoint = endpoint;
		}

		/// <summary>
		/// Must add parameters under exactly the same conditions and in the same order as
		/// createUpdateEndpointSchema. Otherwise the '?' count or positions no longer match the SET
		/// clause. Null or empty strings, UNKNOWN enums and null flags are skipped, so those columns
		/// keep their stored value.
		/// </summary>
		internal PreparedStatement createUpdatePreparedStatement(IDatabaseConnection con, String startSql) {
			PreparedStatement statement = new PreparedStatement(con, startSql);
			// Fills the endpointId = ? that every SET clause begins with, so the key is written
			// back to itself.
			statement.AddParameter(mEndpoint.EndpointId);

			if (mEndpoint.Agency != null && mEndpoint.Agency.Length > 0) {
				statement.AddParameter(mEndpoint.Agency);
			}

			if (mEndpoint.Name != null && mEndpoint.Name.Length > 0) {
				statement.AddParameter(mEndpoint.Name);
			}

			if (mEndpoint.Capability != null && mEndpoint.Capability.Length > 0) {
				statement.AddParameter(mEndpoint.Capability);

				// When the capability text contains "talkgroup" (case-sensitive),
				// talkgroup_enabled is bound as true right after capability. Otherwise the update
				// does not touch that column.
				if(mEndpoint.Capability.Contains("talkgroup")) {
					statement.AddParameter(true);
				}
			}

			if (mEndpoint.CommunityNameList != null && mEndpoint.CommunityNameList.Length > 0) {
				statement.AddParameter(mEndpoint.CommunityNameList);
			}

			if (mEndpoint.Controllable != null) {
				// Flags are written as the integers 1 or 0; a null flag is left out of both
				// passes.
				statement.AddParameter(mEndpoint.Controllable.Value ? 1 : 0);
			}

			if (Endpoint.EStatus.UNKNOWN != mEndpoint.Status) {
				statement.AddParameter(mEndpoint.Status.ToString());
			}

			if (mEndpoint.IconIndex != null && mEndpoint.IconIndex.Length > 0) {
				statement.AddParameter(mEndpoint.IconIndex);
			}

			if (mEndpoint.Secured != null) {
				statement.AddParameter(mEndpoint.Secured.Value ? 1 : 0);
			}

			if (Endpoint.EType.UNKNOWN != mEndpoint.Type) {
				statement.AddParameter(mEndpoint.Type.ToString());
			}

			if (mEndpoint.GroupId != null && mEndpoint.GroupId.Length > 0) {
				statement.AddParameter(mEndpoint.GroupId);
			}

			if (mEndpoint.GroupName != null && mEndpoint.GroupName.Length > 0) {
				statement.AddParameter(mEndpoint.GroupName);
			}

			// Location is bound only when IsLocationValid accepts it, the same test the SET pass
			// uses.
			if (mEndpoint.IsLocationValid()) {
				statement.AddParameter(mEndpoint.Location);
			}

			if (mEndpoint.DoNotDisturb != null) {
				statement.AddParameter(mEndpoint.DoNotDisturb.Value ? 1 : 0);
			}

			return fillWhere(statement);
		}

		/// <summary>
		/// Worked example: an endpoint with only Agency and Secured set, Status and Type UNKNOWN
		/// and everything else null or empty, gives " SET endpointId = ?,agency = ?,secured = ?".
		/// The update then binds EndpointId, Agency, 1 or 0, and EndpointId again for the WHERE
		/// clause. A new column must be added here and in createUpdatePreparedStatement under the
		/// same test and at the same position.
		/// </summary>
		internal String createUpdateEndpointSchema() {
			StringBuilder set = new StringBuilder(" SET ");
			set.Append(SET_ENDPOINT_ID);

			if (mEndpoint.Agency != null && mEndpoint.Agency.Length > 0) {
				set.Append(",");
				set.Append(SET_AGENCY);
			}

			if (mEndpoint.Name != null && mEndpoint.Name.Length > 0) {
				set.Append(",");
				set.Append(SET_NAME);
			}

			if (mEndpoint.Capability != null && mEndpoint.Capability.Length > 0) {
				set.Append(",");
				set.Append(SET_CAPABILITY);

				if (mEndpoint.Capability.Contains("talkgroup")) {
					set.Append(",");
					set.Append(SET_TALKGROUP_ENABLED);
				}
			}

			if (mEndpoint.CommunityNameList != null && mEndpoint.CommunityNameList.Length > 0) {
				set.Append(",");
				set.Append(SET_COMM_NAME_LIST);
			}

			if (mEndpoint.Controllable != null) {
				set.Append(",");
				set.Append(SET_CONTROLLABLE);
			}

			if (Endpoint.EStatus.UNKNOWN != mEndpoint.Status) {
				set.Append(",");
				set.Append(SET_STATUS);
			}

			if (mEndpoint.IconIndex != null && mEndpoint.IconIndex.Length > 0) {
				set.Append(",");
				set.Append(SET_ICON_INDEX);
			}

			if (mEndpoint.Secured != null) {
				set.Append(",");
				set.Append(SET_SECURED);
			}

			if (Endpoint.EType.UNKNOWN != mEndpoint.Type) {
				set.Append(",");
				set.Append(SET_TYPE);
			}

			if (mEndpoint.GroupId != null && mEndpoint.GroupId.Length > 0) {
				set.Append(",");
				set.Append(SET_GROUP_ID);
			}

			if (mEndpoint.GroupName != null && mEndpoint.GroupName.Length > 0) {
				set.Append(",");
				set.Append(SET_GROUP_NAME);
			}

			if(mEndpoint.IsLocationValid()) {
				set.Append(",");
				set.Append(SET_LOCATION);
			}

			if (mEndpoint.DoNotDisturb != null) {
				set.Append(",");
				set.Append(SET_DO_NOT_DISTURB);
			}

			return set.ToString();
		}

		/// <summary>
		/// Binds the endpointId for WHERE endpointId = ?. It must be the last parameter added,
		/// because WHERE ends every statement it serves. Any exception from AddParameter is
		/// rethrown as a DaoException naming the endpoint.
		/// </summary>
		internal PreparedStatement fillWhere(PreparedStatement statement) {
			try {
				statement.AddParameter(mEndpoint.EndpointId);
			} catch(Exception) {
				throw new DaoException("failed to fill where clause for endpoint: " + mEndpoint.EndpointId);
			}

			return statement;
		}

		/// <summary>
		/// Only a null EndpointId is refused; an empty string passes.
		/// </summary>
		internal void validate() {
			if (mEndpoint.EndpointId == null) {
				throw new DaoException("Missing Primary key: 'endpointId' for type Endpoint");
			}
		}

		public PreparedStatement create(IDatabaseConnection con) {
			validate();

			String sql = "INSERT INTO endpoints" + INSERT_COLUMNS;
			PreparedStatement statement = new PreparedStatement(con, sql);

			statement.AddParameter(mEndpoint.EndpointId);
			statement.AddParameter(mEndpoint.Agency);
			statement.AddParameter(mEndpoint.Name);
			// UNKNOWN is stored as NULL, not as the text "UNKNOWN".
			statement.AddParameter(mEndpoint.Status == Endpoint.EStatus.UNKNOWN ? null : mEndpoint.Status.ToString());
			statement.AddParameter(mEndpoint.IconIndex);
			// Nullable flags map to 1, 0 or NULL through int?.
			statement.AddParameter(mEndpoint.Secured == null ? null : (int?)(mEndpoint.Secured.Value ? 1 : 0));
			statement.AddParameter(mEndpoint.Controllable == null ? null : (int?)(mEndpoint.Controllable.Value ? 1 : 0));
			statement.AddParameter(mEndpoint.Type == Endpoint.EType.UNKNOWN ? null : mEndpoint.Type.ToString());
			statement.AddParameter(mEndpoint.Capability);
			statement.AddParameter(mEndpoint.GroupId);
			statement.AddParameter(mEndpoint.GroupName);
			statement.AddParameter(mEndpoint.IsLocationValid() ? mEndpoint.Location : null);
			statement.AddParameter(mEndpoint.CommunityNameList);
			// Unlike the other flags, this column receives a bool: true when Capability contains
			// "talkgroup", and false when Capability is null or lacks it.
			statement.AddParameter(mEndpoint.Capability?.Contains("talkgroup") ?? false);
			statement.AddParameter(mEndpoint.DoNotDisturb == null ? null : (int?)(mEndpoint.DoNotDisturb.Value ? 1 : 0));

			return statement;
		}

		public PreparedStatement update(IDatabaseConnection con) {
			validate();
			// The SET clause and the bindings are built from the endpoint's current values, so
			// they agree as long as the endpoint does not change between the two calls.
			return createUpdatePreparedStatement(con, "UPDATE endpoints" + createUpdateEndpointSchema() + WHERE);
		}

		public PreparedStatement delete(IDatabaseConnection con) {
			validate();

			StringBuilder sql = new StringBuilder();
			// A delete binds only the key, through fillWhere.
			sql.Append("DELETE FROM ").Append("endpoints").Append(WHERE);

			PreparedStatement statement = new PreparedStatement(con, sql.ToString());
			fillWhere(statement);

			return statement;
		}
	}

}
