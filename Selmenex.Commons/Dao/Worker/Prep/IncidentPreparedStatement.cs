/*
 * Builds parameterised INSERT, UPDATE and DELETE statements against the incidents table for one
 * Incident keyed by incident_net_id. Inserts bind all nine columns in the INSERT_COLUMNS order.
 * For updates, createUpdateIncidentSchema names only the columns that hold a value, and
 * createUpdateIncidentPreparedStatement binds those values under the same tests and in the same
 * order before fillWhere adds the key. Each public builder runs validate first, refusing a null or
 * empty IncidentNetId.
 */
using System;
using System.Text;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Dao.Worker.Prep {
	internal class IncidentPreparedStatement : IPreparedStatementCreator {
		/// <summary>
		/// The placeholder count and column order must match the nine AddParameter calls in create.
		/// </summary>
		public static readonly String INSERT_COLUMNS = " (incident_net_id,agency,endpoint_name,incident_name,incident_type,creator,location,secured,conduit_xml ) VALUES (?,?,?,?,?,?,?,?,?)";

		private static readonly String WHERE = " WHERE incident_net_id = ?";
		private static readonly String SET_INCIDENT_NET_ID = "incident_net_id = ?";
		private static readonly String SET_AGENCY = "agency = ?";
		private static readonly String SET_ENDPOINT_NAME = "endpoint_name = ?";
		private static readonly String SET_INCIDENT_NAME = "incident_name = ?";
		private static readonly String SET_INCIDENT_TYPE = "incident_type = ?";
		private static readonly String SET_CONDUIT_XML = "conduit_xml = ?";
		private static readonly String SET_CREATOR = "creator = ?";
		private static readonly String SET_LOCATION = "location = ?";
		private static readonly String SET_SECURE = "secured = ?";

		readonly Incident mIncident;


		public IncidentPreparedStatement(Incident incident) {
			if (incident == null) {
				throw new ArgumentNullException("incident");
			}

			mIncident = incident;
		}


		protected PreparedStatement createUpdateIncidentPreparedStatement(IDatabaseConnection con, String startSql) {
			PreparedStatement statement = new PreparedStatement(con, startSql);
			// Fills incident_net_id = ?, the column every SET clause starts with.
			statement.AddParameter(mIncident.IncidentNetId);

			if (mIncident.Agency != null && mIncident.Agency.Length > 0) {
				statement.AddParameter(mIncident.Agency);
			}

			if (mIncident.EndpointName != null && mIncident.EndpointName.Length > 0) {
				statement.AddParameter(mIncident.EndpointName);
			}

			if (mIncident.IncidentNetName != null && mIncident.IncidentNetName.Length > 0) {
				statement.AddParameter(mIncident.IncidentNetName);
			}

			// An UNKNOWN type is left out, so the stored type is kept.
			if (Incident.EType.UNKNOWN != mIncident.Type) {
				statement.AddParameter(mIncident.Type.ToString());
			}

			if (mIncident.Creator != null && mIncident.Creator.Length > 0) {
				statement.AddParameter(mIncident.Creator);
			}

			if (mIncident.Location != null && mIncident.Location.Length > 0) {
				statement.AddParameter(mIncident.Location);
			}

			// Only a true Secure is written, as 1. When Secure is false, the secured column is
			// left out of both passes and keeps its stored value.
			if (mIncident.Secure) {
				statement.AddParameter(mIncident.Secure ? 1 : 0);
			}

			// ConduitXml is bound last, matching its position at the end of the SET clause.
			if (mIncident.ConduitXml != null && mIncident.ConduitXml.Length > 0) {
				statement.AddParameter(mIncident.ConduitXml);
			}

			return fillWhere(statement);
		}

		/// <summary>
		/// Example: an incident with Agency and Location set, Type UNKNOWN, Secure false and the
		/// other strings empty gives " SET incident_net_id = ?,agency = ?,location = ?". The update
		/// then binds IncidentNetId, Agency, Location, and IncidentNetId again for WHERE.
		/// </summary>
		protected String createUpdateIncidentSchema() {
			StringBuilder set = new StringBuilder(" SET ");
			set.Append(SET_INCIDENT_NET_ID);

			if (mIncident.Agency != null && mIncident.Agency.Length > 0) {
				set.Append(",");
				set.Append(SET_AGENCY);
			}

			if (mIncident.EndpointName != null && mIncident.EndpointName.Length > 0) {
				set.Append(",");
				set.Append(SET_ENDPOINT_NAME);
			}

			if (mIncident.IncidentNetName != null && mIncident.IncidentNetName.Length > 0) {
				set.Append(",");
				set.Append(SET_INCIDENT_NAME);
			}

			if (Incident.EType.UNKNOWN != mIncident.Type) {
				set.Append(",");
				set.Append(SET_INCIDENT_TYPE);
			}

			if (mIncident.Creator != null && mIncident.Creator.Length > 0) {
				set.Append(",");
				set.Append(SET_CREATOR);
			}

			if (mIncident.Location != null && mIncident.Location.Length > 0) {
				set.Append(",");
				set.Append(SET_LOCATION);
			}

			if (mIncident.Secure) {
				set.Append(",");
				set.Append(SET_SECURE);
			}

			if (mIncident.ConduitXml != null && mIncident.ConduitXml.Length > 0) {
				set.Append(",");
				set.Append(SET_CONDUIT_XML);
			}

			return set.ToString();
		}


		/// <summary>
		/// Appends the key for the trailing WHERE incident_net_id = ?, so it must come after every
		/// SET binding.
		/// </summary>
		protected PreparedStatement fillWhere(PreparedStatement statement) {
			statement.AddParameter(mIncident.IncidentNetId);

			return statement;
		}

		protected void validate() {
			if (String.IsNullOrEmpty(mIncident.IncidentNetId)) {
				throw new DaoException("Missing Primary key: 'incidentNetId' for type Incident");
			}
		}

		public PreparedStatement create(IDatabaseConnection con) {
			this.validate();

			String sql = "INSERT INTO incidents" + IncidentPreparedStatement.INSERT_COLUMNS;
			PreparedStatement statement = new PreparedStatement(con, sql);

			statement.AddParameter(mIncident.IncidentNetId);
			statement.AddParameter(mIncident.Agency);
			statement.AddParameter(mIncident.EndpointName);
			statement.AddParameter(mIncident.IncidentNetName);
			// The type name is stored even when it is UNKNOWN, unlike in the update path.
			statement.AddParameter(mIncident.Type.ToString());
			statement.AddParameter(mIncident.Creator);
			statement.AddParameter(mIncident.Location);
			// Create binds Secure as a bool, while the update path binds 1 or 0.
			statement.AddParameter(mIncident.Secure);
			statement.AddParameter(mIncident.ConduitXml);

			return statement;
		}

		public PreparedStatement update(IDatabaseConnection con) {
			this.validate();

			String stmt = "UPDATE incidents" + createUpdateIncidentSchema() + WHERE;
			return createUpdateIncidentPreparedStatement(con, stmt);
		}

		public PreparedStatement delete(IDatabaseConnection con) {
			this.validate();

			String sql = "DELETE FROM incidents" + WHERE;
			PreparedStatement statement = new PreparedStatement(con, sql);
			fillWhere(statement);

			return statement;
		}
	}
}
