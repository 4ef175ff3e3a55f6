/*
 * Builds parameterised INSERT, UPDATE and DELETE statements against the talkgroup table for one
 * Talkgroup keyed by its name. An update's SET clause always names talkgroup_name and adds type,
 * creator and talkgroup_active only when they have a value. The bindings follow under the same
 * tests and in the same order, and fillWhere then binds the name again for the WHERE clause. Each
 * public builder runs validate first, refusing a null name.
 */
using System;
using System.Text;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Dao.Worker.Prep {
	internal class TalkgroupPreparedStatement : IPreparedStatementCreator {
		/// <summary>
		/// Four columns, bound in this order by create.
		/// </summary>
		private static readonly String INSERT_COLUMNS = " (talkgroup_name,type,creator,talkgroup_active ) VALUES (?,?,?,?)";

		private static readonly String WHERE = " WHERE talkgroup_name = ?";
		private static readonly String SET_TALKGROUP_NAME = "talkgroup_name = ?";
		private static readonly String SET_TYPE = "type = ?";
		private static readonly String SET_CREATOR = "creator = ?";
		private static readonly String SET_ACTIVE = "talkgroup_active = ?";

		readonly Talkgroup mTalkgroup;


		public TalkgroupPreparedStatement(Talkgroup talkgroup) {
			if(talkgroup == null) {
				throw new ArgumentNullException("talkgroup", "Talkgroup parameter must not be null.");
			}

			mTalkgroup = talkgroup;
		}

		public PreparedStatement create(IDatabaseConnection con) {
			validate();

			String sql = "INSERT INTO talkgroup" + TalkgroupPreparedStatement.INSERT_COLUMNS;
			PreparedStatement statement = new PreparedStatement(con, sql);

			statement.AddParameter(mTalkgroup.Name);
			// The type name is stored even when it is UNKNOWN.
			statement.AddParameter(mTalkgroup.Type.ToString());
			statement.AddParameter(mTalkgroup.Creator);
			statement.AddParameter(mTalkgroup.Active);

			return statement;
		}

		public PreparedStatement update(IDatabaseConnection con) {
			validate();

			return createUpdatePreparedStatement(con, "UPDATE talkgroup" + createUpdateTalkgroupSchema() + WHERE);
		}

		public PreparedStatement delete(IDatabaseConnection con) {
			validate();

			String sql = "DELETE FROM talkgroup" + WHERE;
			PreparedStatement statement = new PreparedStatement(con, sql);
			fillWhere(statement);

			return statement;
		}

		protected PreparedStatement createUpdatePreparedStatement(IDatabaseConnection con, String startSql) {
			PreparedStatement statement = new PreparedStatement(con, startSql);

			// The SET clause always names talkgroup_name, so the name is bound even when empty.
			if (mTalkgroup.Name != null) {
				statement.AddParameter(mTalkgroup.Name);
			}

			// Type is compared with Incident.EType.UNKNOWN, the same test the SET pass uses, so
			// the two passes stay in step.
			if (Incident.EType.UNKNOWN != mTalkgroup.Type) {
				statement.AddParameter(mTalkgroup.Type.ToString());
			}

			if (mTalkgroup.Creator != null && mTalkgroup.Creator.Length > 0) {
				statement.AddParameter(mTalkgroup.Creator);
			}

			if (mTalkgroup.Active != null) {
				// Active is bound as its bool value only when set; a null Active keeps the stored
				// column.
				statement.AddParameter(mTalkgroup.Active.Value);
			}

			return fillWhere(statement);
		}

		/// <summary>
		/// Example: a talkgroup with a name, Creator set, Active null and an UNKNOWN type gives "
		/// SET talkgroup_name = ?,creator = ?", bound to Name, Creator, and then Name again for
		/// WHERE.
		/// </summary>
		protected String createUpdateTalkgroupSchema() {
			StringBuilder set = new StringBuilder(" SET ");
			set.Append(SET_TALKGROUP_NAME);

			if (Incident.EType.UNKNOWN != mTalkgroup.Type) {
				set.Append(",");
				set.Append(SET_TYPE);
			}

			if (mTalkgroup.Creator != null && mTalkgroup.Creator.Length > 0) {
				set.Append(",");
				set.Append(SET_CREATOR);
			}

			if (mTalkgroup.Active != null) {
				set.Append(",");
				set.Append(SET_ACTIVE);
			}

			return set.ToString();
		}

		protected PreparedStatement fillWhere(PreparedStatement statement) {
			statement.AddParameter(mTalkgroup.Name);

			return statement;
		}

		/// <summary>
		/// Only a null name is refused; an empty name passes and is used as the key.
		/// </summary>
		protected void validate() {
			if (mTalkgroup == null || mTalkgroup.Name == null) {
				throw new DaoException("Missing Primary key: 'talkgroupName' for type Talkgroup");
			}
		}
	}
}
