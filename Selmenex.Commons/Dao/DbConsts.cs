/*
 * Holds the SQL text that builds the database: table and column names as constants, reusable
 * column-type fragments, and one CREATE statement per table, each made by joining a column name to
 * a fragment. The nine statements define endpoints and incidents, each with a primary key, plus
 * seven further tables that share text columns such as endpointId, incident_net_id and
 * talkgroup_name. Every statement uses create table if not exists, so running them again leaves
 * existing tables as they are.
 */
namespace Selmenex.Commons.Dao {
  /// <summary>
  /// Being internal, these constants are visible only inside this assembly, and as const fields
  /// their values are compiled into each place that uses them.
  /// </summary>
  internal static class DbConsts {
    /// <summary>
    /// The CREATE statements below spell these same table names as literals rather than using the
    /// constants, so renaming a table means changing both places.
    /// </summary>
    public const string TABLE_ENDPOINTS = "endpoints";
    public const string TABLE_INCIDENTS = "incidents";
    public const string TABLE_INCIDENT_MEMBERS = "incident_members";
    public const string TABLE_TEXT_MSG = "text_messages";
    public const string TABLE_FILE_MSG = "file_messages";
    public const string TABLE_INCIDENT_NET_CONDUITS = "incident_net_conduit";
    public const string TABLE_TALKGROUP = "talkgroup";
    public const string TABLE_TALKGROUP_ENDPOINT = "talkgroup_endpoint";
    public const string TABLE_BLOCKED_ENDPOINT = "blocked_endpoint";

    /// <summary>
    /// Column names are shared across tables; endpointId, for instance, appears in seven of the
    /// nine tables, all but incidents and talkgroup.
    /// </summary>
    public const string COLUMN_ID = "id";
    public const string COLUMN_ENDPOINT_ID = "endpointId";
    public const string COLUMN_AGENCY = "agency";
    public const string COLUMN_ENDPOINT_NAME = "endpoint_name";
    public const string COLUMN_INCIDENT_NAME = "incident_name";
    public const string COLUMN_STATUS = "status";
    public const string COLUMN_ICON_INDEX = "iconIndex";
    public const string COLUMN_SECURED = "secured";
    public const string COLUMN_CONTROLLABLE = "controllable";
    public const string COLUMN_TYPE = "type";
    public const string COLUMN_CAPABILITY = "capability";
    public const string COLUMN_GROUP_ID = "group_id";
    public const string COLUMN_GROUP_NAME = "group_name";
    public const string COLUMN_LOCATION = "location";
    public const string COLUMN_COMM_NAME_LIST = "comm_name_list";
    /// <summary>
    /// incident_net_id is the primary key of incidents and also a column of incident_members,
    /// text_messages, file_messages and incident_net_conduit.
    /// </summary>
    public const string COLUMN_INCIDENT_NET_ID = "incident_net_id";
    public const string COLUMN_CONDUIT = "conduit";
    public const string COLUMN_CONDUITXML = "conduit_xml";
    public const string COLUMN_INCIDENT_TYPE = "incident_type";
    public const string COLUMN_CREATOR = "creator";
    public const string COLUMN_DEVCONTROL_XML = "dev_control_xml";
    public const string COLUMN_INVITING_ENDPOINT = "inviting_endpoint";
    public const string COLUMN_DESTINATION = "destination";
    public const string COLUMN_FLOW = "flow";
    public const string COLUMN_FLOW_STATE = "flow_state";
    /// <summary>
    /// time_stamp is declared DATETIME with a default in text_messages, but as a plain VARCHAR with
    /// no default in file_messages, so that table needs the value supplied on insert or it is null.
    /// </summary>
    public const string COLUMN_TIMESTAMP = "time_stamp";
    public const string COLUMN_AUTO_TIMESTAMP = "auto_timestamp";
    public const string COLUMN_PARENT_ID = "parent_id";
    public const string COLUMN_LEVEL = "level";
    public const string COLUMN_LABEL = "label";
    public const string COLUMN_MESSAGE = "message";
    public const string COLUMN_TITLE = "title";
    public const string COLUMN_SIZE = "size";
    /// <summary>
    /// file_messages holds download_state and state as separate columns, alongside status and
    /// file_progress, which is the column behind COLUMN_PROGRESS.
    /// </summary>
    public const string COLUMN_DL_STATE = "download_state";
    public const string COLUMN_STATE = "state";
    public const string COLUMN_PROGRESS = "file_progress";
    public const string COLUMN_DESCRIPTION = "description";
    public const string COLUMN_NAME = "name";
    public const string COLUMN_RX_ENABLED = "rx_enabled";
    public const string COLUMN_VAL = "val";
    public const string COLUMN_DO_NOT_DISTURB = "do_not_disturb";
    /// <summary>
    /// talkgroup_enabled is declared with VARCHAR in endpoints, not with a BOOLEAN fragment.
    /// </summary>
    public const string COLUMN_TALKGROUP_ENABLED = "talkgroup_enabled";
    public const string COLUMN_TALKGROUP_NAME = "talkgroup_name";
    public const string COLUMN_TALKGROUP_ACTIVE = "talkgroup_active";
    public const string COLUMN_SELECTED_CHANNEL_ID = "selected_channel_id";
    public const string COLUMN_SELECTED_CHANNEL_NAME = "selected_channel_name";

    /// <summary>
    /// Kept as a string, the same type as IDatabase.Version.
    /// </summary>
    public const string HSQL_DATABASE_VERSION = "3";

    /// <summary>
    /// A column definition that fills in the current time when an insert leaves the column out; the
    /// trailing comma lets another column follow.
    /// </summary>
    public const string STATEMENT_TIMESTAMP = " TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL, ";
    /// <summary>
    /// Because of if not exists, a statement run against a table that already exists changes
    /// nothing, so a column added to a statement below does not reach a table created earlier.
    /// </summary>
    public const string CREATE_TABLE = "create table if not exists ";
    public const string END_PAREN = " );";
    /// <summary>
    /// VC, VARCHAR and VARCHAR_END differ only in their endings: VC ends with a space, VARCHAR with
    /// a comma and space, and VARCHAR_END with nothing, so only VARCHAR separates a column from the
    /// next one by itself.
    /// </summary>
    public const string VC = " VARCHAR(1000) ";
    /// <summary>
    /// Example: "endpoint_name" + VARCHAR gives "endpoint_name VARCHAR(1000), ", ready for the next
    /// column name.
    /// </summary>
    public const string VARCHAR = " VARCHAR(1000), ";
    /// <summary>
    /// Ends in a comma with no space, which SQL accepts: "secured" + BOOLEAN + "location" gives
    /// "secured BOOLEAN,location".
    /// </summary>
    public const string BOOLEAN = " BOOLEAN,";
    /// <summary>
    /// NBOOLEAN and NBOOL_END add an explicit NULL constraint; NBOOL_END has no comma and closes
    /// the talkgroup column list.
    /// </summary>
    public const string NBOOLEAN = " BOOLEAN NULL,";
    public const string NBOOL_END = " BOOLEAN NULL";
    /// <summary>
    /// Used for the last column before the closing parenthesis, or before further text such as the
    /// PRIMARY KEY clause on endpointId.
    /// </summary>
    public const string VARCHAR_END = " VARCHAR(1000)";

    /// <summary>
    /// Builds "create table if not exists endpoints(endpointId VARCHAR(1000) PRIMARY KEY ON
    /// CONFLICT ROLLBACK,endpoint_name VARCHAR(1000), ..." and ends with comm_name_list through
    /// VARCHAR_END, so no comma comes before the parenthesis. In SQLite, ON CONFLICT ROLLBACK makes
    /// an insert of an existing endpointId roll back the current transaction unless the statement
    /// names its own conflict rule, such as INSERT OR REPLACE. WITHOUT ROWID stores rows by that
    /// primary key and requires one.
    /// </summary>
    public const string ENDPOINT_DATABASE_CREATE = "create table if not exists endpoints" +
                                                   "("+ 
                                                   "endpointId" + VARCHAR_END + " PRIMARY KEY ON CONFLICT ROLLBACK," + 
                                                   "endpoint_name" + VARCHAR +
                                                   "agency" + VARCHAR +
                                                   "status" + VARCHAR + 
                                                   "iconIndex" + VARCHAR + 
                                                   "secured" + NBOOLEAN + 
                                                   "controllable" + NBOOLEAN + 
                                                   "type" + VARCHAR + 
                                                   "capability" + VARCHAR + 
                                                   "group_id" + VARCHAR + 
                                                   "group_name" + VARCHAR + 
                                                   "location" + VARCHAR + 
                                                   "do_not_disturb" + NBOOLEAN + 
                                                   "talkgroup_enabled" + VARCHAR + 
                                                   "comm_name_list" + VARCHAR_END + 
                                                   ") WITHOUT ROWID;";

    /// <summary>
    /// Follows the same pattern, keyed on incident_net_id with the same conflict rule and WITHOUT
    /// ROWID; secured uses BOOLEAN here rather than NBOOLEAN, and conduit_xml closes the list.
    /// </summary>
    public const string INCIDENT_DATABASE_CREATE = "create table if not exists incidents" +
                                                   "(" +
                                                   "incident_net_id" + VARCHAR_END + " PRIMARY KEY ON CONFLICT ROLLBACK," + 
                                                   "agency" + VARCHAR + 
                                                   "endpoint_name" + VARCHAR + 
                                                   "incident_name" + VARCHAR + 
                                                   "secured" + BOOLEAN + 
                                                   "location" + VARCHAR + 
                                                   "incident_type" + VARCHAR + 
                                                   "creator" + VARCHAR + 
                                                   "conduit_xml" + VARCHAR_END + 
                                                   ") WITHOUT ROWID;";

    /// <summary>
    /// No primary key or unique constraint is declared, so the schema accepts several rows with the
    /// same endpointId and incident_net_id pair; unlike the two tables above, this table keeps
    /// SQLite's implicit rowid.
    /// </summary>
    public const string INCIDENT_MEMBER_DATABASE_CREATE = "create table if not exists incident_members" +
                                                          "(" +
                                                          "endpointId" + VARCHAR + 
                                                          "incident_net_id" + VARCHAR + 
                                                          "inviting_endpoint" + VARCHAR + 
                                                          "selected_channel_id" + VARCHAR + 
                                                          "selected_channel_name" + VARCHAR + 
                                                          "destination" + VARCHAR + 
                                                          "dev_control_xml" + VARCHAR + 
                                                          "status" + VARCHAR_END + 
                                                          " );";

    /// <summary>
    /// time_stamp takes the current time when an insert leaves it out, and NOT NULL rejects an
    /// explicit null. message is declared VARCHAR(1000000); SQLite, whose WITHOUT ROWID syntax
    /// these statements use, does not enforce VARCHAR lengths, so both sizes act only as declared
    /// types.
    /// </summary>
    public const string TEXT_MSG_DATABASE_CREATE = "create table if not exists text_messages" +
                                                   "(" +
                                                   "time_stamp" + " DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL, " + 
                                                   "agency" + VARCHAR + 
                                                   "endpoint_name" + VARCHAR + 
                                                   "endpointId" + VARCHAR + 
                                                   "incident_net_id" + VARCHAR + 
                                                   "message" + " VARCHAR(1000000) );";

    /// <summary>
    /// Every column, size and time_stamp included, is VARCHAR, so values are stored and sorted as
    /// text, for example "10" sorts before "9"; id here is an ordinary column, not a key.
    /// </summary>
    public const string FILE_MSG_DATABASE_CREATE = "create table if not exists file_messages" +
                                                   "(" +
                                                   "id" + VARCHAR + 
                                                   "incident_net_id" + VARCHAR + 
                                                   "title" + VARCHAR + 
                                                   "size" + VARCHAR + 
                                                   "time_stamp" + VARCHAR + 
                                                   "location" + VARCHAR + 
                                                   "state" + VARCHAR + 
                                                   "download_state" + VARCHAR + 
                                                   "status" + VARCHAR + 
                                                   "file_progress" + VARCHAR + 
                                                   "description" + VARCHAR + 
                                                   "endpointId" + VARCHAR + 
                                                   "destination" + VARCHAR_END + 
                                                   " );";
    
    /// <summary>
    /// rx_enabled is the only BOOLEAN column here, and with no key declared, two rows may share the
    /// same incident_net_id and name.
    /// </summary>
    public const string INCIDENT_NET_CONDUIT_DATABASE_CREATE = "create table if not exists incident_net_conduit" +
                                                               "(" +
                                                               "incident_net_id" + VARCHAR + 
                                                               "conduit" + VARCHAR +
                                                               "endpointId" + VARCHAR +
                                                               "rx_enabled" + BOOLEAN +
                                                               "flow_state" + VARCHAR +
                                                               "name" + VARCHAR +
                                                               "flow" + VARCHAR +
                                                               "type" + VARCHAR_END +
                                                               " );";

    /// <summary>
    /// talkgroup_name carries no key or unique constraint, so the schema allows two talkgroups with
    /// one name; talkgroup_active closes the list through NBOOL_END.
    /// </summary>
    public const string TALKGROUP_DATABASE_CREATE = "create table if not exists talkgroup" +
                                                    "(" +
                                                    "talkgroup_name" + VARCHAR + 
                                                    "creator" + VARCHAR + 
                                                    "type" + VARCHAR +
                                                    "talkgroup_active" + NBOOL_END +
                                                    " );";

    /// <summary>
    /// Rows share talkgroup_name with the talkgroup table by text and hold endpoint_name and agency
    /// themselves, so reading those fields needs no join to endpoints.
    /// </summary>
    public const string TALKGROUP_ENDPOINT_DATABASE_CREATE = "create table if not exists talkgroup_endpoint" +
                                                             "("+ 
                                                             "talkgroup_name" + VARCHAR + 
                                                             "endpointId" + VARCHAR +
                                                             "endpoint_name" + VARCHAR + 
                                                             "agency" + VARCHAR_END + 
                                                             " );";

    /// <summary>
    /// Holds the same three endpoint columns found in endpoints, but with no key, so one endpointId
    /// can appear in more than one row.
    /// </summary>
    public const string BLOCKED_ENDPOINTS_DATABASE_CREATE = "create table if not exists blocked_endpoint" +
                                                            "("+ 
                                                            "endpointId" + VARCHAR + 
                                                            "agency" + VARCHAR +
                                                            "endpoint_name" + VARCHAR_END + 
                                                            " );";
  }
}
