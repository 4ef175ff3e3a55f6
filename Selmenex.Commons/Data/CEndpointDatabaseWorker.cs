/*
 * Holds the SQL text for endpoint lookups, built by joining shared fragments so each query selects
 * every column of the endpoints table and filters with '?' positional parameters.
 */
namespace Selmenex.Commons.Data
{
	internal static class CEndpointDatabaseWorker
	{
		/** Hibernate statements */
		public static readonly string SELECT = "SELECT * FROM ";
		public static readonly string WHERE = " WHERE ";
		public static readonly string EQUALS_QUESTION = " = ? ";
		public static readonly string HSQL_STATEMENT_FIND_ENDPOINT = SELECT + "endpoints" + WHERE + "endpointId" + EQUALS_QUESTION;
		public static readonly string HSQL_STATEMENT_FIND_BY_AGENCY = SELECT + "endpoints" + WHERE + "agency" + EQUALS_QUESTION;
		public static readonly string HSQL_STATEMENT_FIND_BY_TYPE = SELECT + "endpoints" + WHERE + "type" + EQUALS_QUESTION;
		/// <summary>
		/// Binds two parameters in order, agency first and then type; the joined text reads "SELECT
		/// * FROM endpoints WHERE agency = ?  AND type = ? ".
		/// </summary>
		public static readonly string HSQL_STATEMENT_FIND_BY_AGENCY_AND_TYPE = SELECT + "endpoints" + WHERE + "agency" + EQUALS_QUESTION + " AND type" + EQUALS_QUESTION;
		public static readonly string HSQL_STATEMENT_ALL_ENDPOINTS = SELECT + "endpoints";
	}
}
