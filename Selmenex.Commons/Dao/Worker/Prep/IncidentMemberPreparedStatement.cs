/*
 * Builds parameterised INSERT, UPDATE and DELETE statements against the incident_members table for
 * one IncidentMember, whose row is identified by incident net id and endpoint id together. Inserts
 * bind all seven columns as given. Updates pair a SET clause that lists only filled-in columns
 * with a parameter list built under the same tests and in the same order, then append both key
 * values for the WHERE clause. Every public builder calls validate first, so a null or empty key
 * stops it with a DaoException.
 */
using System;
using System.Text;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Dao.Worker.Prep {
	internal class IncidentMemberPreparedStatement : IPreparedStatementCreator {
		public static readonly String INSERT_COLUMNS = " (endpointId,incident_net_id,inviting_endpoint,destination,status,selected_channel_id,selected_channel_name ) VALUES (?,?,?,?,?,?,?)";

		/// <summary>
		/// The keys appear here as incident net id, then endpoint id, which is the order in which
		/// fillWhere binds them.
		/// </summary>
		private static readonly String WHERE = " WHERE incident_net_id = ? AND endpointId = ?";
		private static readonly String SET_ENDPOINT_ID = "endpointId = ?";
		private static readonly String SET_INVITING_ENDPOINT = "inviting_endpoint = ?";
		private static readonly String SET_DESTINATION = "destination = ?";
		private static readonly String SET_STATUS = "status = ?";
		private static readonly String SET_CHANNEL_ID = "selected_channel_id = ?";
		private static readonly String SET_CHANNEL_NAME = "selected_channel_name = ?";

		readonly IncidentMember mIncidentMember;


		public IncidentMemberPreparedStatement(IncidentMember incidentMember) {
			if (incidentMember == null) {
				throw new System.ArgumentNullException("incidentMember");
			}

			mIncidentMember = incidentMember;
		}

		protected PreparedStatement createUpdateIncidentPreparedStatement(IDatabaseConnection con, String startSql) {
			PreparedStatement statement = new PreparedStatement(con, startSql);
			// Fills the endpointId = ? that opens every SET clause.
			statement.AddParameter(mIncidentMember.EndpointId);

			if (mIncidentMember.InvitingEndpoint != null && mIncidentMember.InvitingEndpoint.Length > 0) {
				statement.AddParameter(mIncidentMember.InvitingEndpoint);
			}

			if (mIncidentMember.Destination != null && mIncidentMember.Destination.Length > 0) {
				statement.AddParameter(mIncidentMember.Destination);
			}

			// A Status of NULL leaves the status column out; the SET pass uses the same test.
			if (IncidentMember.EStatus.NULL != mIncidentMember.Status) {
				statement.AddParameter(mIncidentMember.Status.ToString());
			}

			if (mIncidentMember.ChannelID != null && mIncidentMember.ChannelID.Length > 0) {
				statement.AddParameter(mIncidentMember.ChannelID);
			}

			if (mIncidentMember.ChannelName != null && mIncidentMember.ChannelName.Length > 0) {
				statement.AddParameter(mIncidentMember.ChannelName);
			}

			return fillWhere(statement);
		}


		/// <summary>
		/// Example: a member with only Status set gives " SET endpointId = ?,status = ?". The
		/// update then binds EndpointId, the status name, IncidentNetId and EndpointId: four values
		/// for four placeholders.
		/// </summary>
		protected String createUpdateIncidentMemberSchema() {
			StringBuilder set = new StringBuilder(" SET ");
			set.Append(SET_ENDPOINT_ID);

			if (mIncidentMember.InvitingEndpoint != null && mIncidentMember.InvitingEndpoint.Length > 0) {
				set.Append(",");
				set.Append(SET_INVITING_ENDPOINT);
			}

			if (mIncidentMember.Destination != null && mIncidentMember.Destination.Length > 0) {
				set.Append(",");
				set.Append(SET_DESTINATION);
			}

			if (IncidentMember.EStatus.NULL != mIncidentMember.Status) {
				set.Append(",");
				set.Append(SET_STATUS);
			}

			if (mIncidentMember.ChannelID != null && mIncidentMember.ChannelID.Length > 0) {
				set.Append(",");
				set.Append(SET_CHANNEL_ID);
			}

			if (mIncidentMember.ChannelName != null && mIncidentMember.ChannelName.Length > 0) {
				set.Append(",");
				set.Append(SET_CHANNEL_NAME);
			}

			return set.ToString();
		}


		/// <summary>
		/// Must be the last binding in a statement, because WHERE closes both the update and the
		/// delete SQL.
		/// </summary>
		protected PreparedStatement fillWhere(PreparedStatement statement) {
			statement.AddParameter(mIncidentMember.IncidentNetId);
			statement.AddParameter(mIncidentMember.EndpointId);

			return statement;
		}

		protected void validate() {
			if (String.IsNullOrEmpty(mIncidentMember.IncidentNetId)) {
				throw new DaoException("Missing Primary key: 'incidentNetId' for type IncidentMember");
			}

			// Empty strings count as missing here, unlike in EndpointPreparedStatement, which
			// refuses only null.
			if (String.IsNullOrEmpty(mIncidentMember.EndpointId)) {
				throw new DaoException("Missing Primary key: 'endpointId' for type IncidentMember");
			}
		}

		public PreparedStatement create(IDatabaseConnection con) {
			validate();

			String sql = "INSERT INTO incident_members" + IncidentMemberPreparedStatement.INSERT_COLUMNS;
			PreparedStatement statement = new PreparedStatement(con, sql);

			statement.AddParameter(mIncidentMember.EndpointId);
			statement.AddParameter(mIncidentMember.IncidentNetId);
			statement.AddParameter(mIncidentMember.InvitingEndpoint);
			statement.AddParameter(mIncidentMember.Destination);
			// Unlike the update path, create binds the status name unconditionally, including when
			// Status is NULL.
			statement.AddParameter(mIncidentMember.Status.ToString());
			statement.AddParameter(mIncidentMember.ChannelID);
			statement.AddParameter(mIncidentMember.ChannelName);

			return statement;
		}

		public PreparedStatement update(IDatabaseConnection con) {
			validate();

			return createUpdateIncidentPreparedStatement(con, "UPDATE incident_members" + createUpdateIncidentMemberSchema() + WHERE);
		}

		public PreparedStatement delete(IDatabaseConnection con) {
			validate();

			String sql = "DELETE FROM incident_members" + WHERE;
			PreparedStatement statement = new PreparedStatement(con, sql);
			fillWhere(statement);

			return statement;
		}

	}
}
