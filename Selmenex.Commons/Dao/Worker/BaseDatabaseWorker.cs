using System;
using System.Collections.Generic;

namespace Selmenex.Commons.Dao.Worker
{
	/// <summary>
	/// This is the base class which database workers are supposed to implement. 
	/// It consists of different utility methods which may be used to easily form a prepared statement. It also contians constants which may be used to spare typos resulting in run-time errors.
	/// </summary>
	public class BaseDatabaseWorker
    {
        /// <summary>
        /// This constant refers to the keyword which is required by many BaseDatabaseWorker methods. This keyword is supposed to indicate the beginning of an SQL select statement.
        /// </summary>
        public const string STATEMENT_RECORD_EXISTS = "SELECT count(*) as rowcount FROM ";

        /// <summary>
        /// When constructing an SQL statement the where clause may be constructed using this concatentation string.
        /// </summary>
        public const string WHERE = " WHERE ";

        /// <summary>
        /// When constructing an SQL statement the 'inner join' clause may be constructed using this concatentation string.
        /// </summary>
        public const string INNER_JOIN = " INNER JOIN ";

        public const string LEFT_JOIN = " LEFT JOIN ";

        /// <summary>
        /// Just a note, the spaces are needed after the FROM and before the WHERE, because the statements will be built like this: "SELECT * FROM tableName WHERE ..."
        /// </summary>
        public const string SELECT_ALL_FROM = "SELECT * FROM ";

        /// <summary>
        /// When constructing an SQL statement this constant may be used when a 'dot' concantenation is required.
        /// </summary>
        public const string DOT = ".";

        /// <summary>
        /// When constructing an SQL statement this constant may be used in 'join-on' queries.
        /// </summary>
        public const string ON = " ON ";

        public const string EQUALS_QUESTION = " = ?";

        public const string AND = " AND ";

        public const string COMMA = ", ";

        private const String LOWER = "LOWER(";

        /// <summary>
        /// A column name as written in a statement's column list.
        /// </summary>
        public static string key(string column)
        {
            return column;
        }

        /// <summary>
        /// A column compared with a bound parameter, for a WHERE clause.
        /// </summary>
        public static string where(string column)
        {
            return column + EQUALS_QUESTION;
        }

        /// <summary>
        /// A column set from a bound parameter, for an UPDATE's SET clause.
        /// </summary>
        public static string setKey(string column)
        {
            return column + EQUALS_QUESTION;
        }


        /// <summary>
        /// This method returns true if a record based on the prepared statement exists. If an exception occurs a DaoException is thrown.
        /// </summary>
        /// <param name="preparedStatement">The prepared statement to be checked upon. This statement must contain a pre-loaded SQL statement to be executed.</param>
        /// <returns>True if the record exists.</returns>
        public bool recordExists(PreparedStatement preparedStatement)
        {
            if (preparedStatement == null)
            {
				throw new DaoException("Parameter is null", new ArgumentNullException("preparedStatement", "Parameter may not be null"));
            }
			
            // Text must begin exactly with STATEMENT_RECORD_EXISTS, including case and spacing.
            // Any other statement is rejected before it runs.
            if (string.IsNullOrEmpty(preparedStatement.Text) || !preparedStatement.Text.StartsWith(STATEMENT_RECORD_EXISTS))
            {
                throw new DaoException("preparedStatusment is not correctly initialized", new ArgumentException("preparedStatement", "preparedStatement must be pre-loaded with existence SQL"));
            }
            
            try
			{
                var cnt = preparedStatement.ExecuteScalar();

                // Only a long above zero counts as a hit. A null or any other numeric type yields
                // false.
                return cnt is long && ((long)cnt) > 0;
			}
            catch (Exception e)
            {
                throw new DaoException("Error checking if record exists ", e);
            }
        }


        /**
	     * String representation of the given filter criteria: every column is compared
	     * lower-cased with "LOWER(column) LIKE ?", joined by the operator of the criteria.
	     *
	     * @param criterias
	     *            A list of {@link FilterCriteria} objects which contain the column name in the database, the keyword and the type of search.
	     * @return A string which may be used in an SQL prepared statement.
	     */
        public String buildSearchCriteria(List<FilterCriteria> criterias)
        {
			// For two criteria joined by AND the result is "(LOWER(a) LIKE ? AND LOWER(b) LIKE
			// ?)". A null or empty list gives "", so the caller decides whether to add WHERE.
			// Operator's ToString text is written straight into the SQL.
			var search = new System.Text.StringBuilder();
            if (criterias != null && criterias.Count > 0)
            {
                search.Append('(');
                for (int i = 0; i < criterias.Count; i++)
                {
                    var criteria = criterias[i];
					search.Append(LOWER + criteria.Column + ") LIKE ?");
                    if (i != criterias.Count - 1)
                    {
                        // Uses the operator of the current criterion, not the next one, to join it
                        // to the following criterion.
                        search.Append(" " + criteria.Operator + " ");
                    }
                }
                search.Append(')');
            }
            return search.ToString();
        }

        /// <summary>
        /// This method fills a prepared statement based on a search criteria with the lower-cased keyword and wildcards. 
        /// * 		START searches for database records starting with keyword 
        /// * 		(i.e. "store%"), ANY searches for records containing the search-keyword ("%store%"), 
        /// * 		END searches for database records ending with the keyword ("%store") and EXACT searches 
        /// * 		for database records containing exact values as passed through the search keyword ("store").
        /// * 
        /// * 		The outcome of this method cannot be checked by the prepared statement itself. This function does not check for 
        /// * 		proper combination of parameters and columns in your database. One or the other may cause problems during execution 
        /// * 		of the actual prepared statement.
	     /// </summary>
	     /// <param name="criteria">The search criteria.</param>
	     /// <param name="preparedStatement">The prepared statement.</param>
	     /// <see cref="FilterCriteria"/>
	     public PreparedStatement fillSearchCriteria(List<FilterCriteria> criteria, PreparedStatement preparedStatement)
        {
            if (preparedStatement == null)
            {
				throw new DaoException("Parameter is null", new ArgumentNullException("preparedStatement", "Parameter may not be null"));
            }
			
            try
			{
                // Parameters must be added after those for any earlier placeholders in the
                // statement, since binding is positional. A null Search throws. Only OdbcException
                // is wrapped, so a NullReferenceException passes through unwrapped.
                if (criteria != null && criteria.Count > 0)
                {
                    foreach (var f in criteria)
                    {
                        switch (f.Matcher)
                        {
                            case FilterMatcher.START:
                                preparedStatement.AddParameter(f.Search.ToLowerInvariant() + '%');
                                break;
                            case FilterMatcher.END:
                                preparedStatement.AddParameter('%' + f.Search.ToLowerInvariant());
                                break;
                            case FilterMatcher.ANY:
                                preparedStatement.AddParameter('%' + f.Search.ToLowerInvariant() + '%');
                                break;
                            case FilterMatcher.EXACT:
                                preparedStatement.AddParameter(f.Search.ToLowerInvariant());
                                break;
                        }
                    }
                }
            }
            catch (System.Data.Odbc.OdbcException e)
            {
				throw new DaoException("BaseDatabaseWorker - fillSearchCriteria problem!", e);
            }
            return preparedStatement;
        }

        /// <summary>
        /// This method may be used to create order-by criteria.
        /// </summary>
        /// <param name="orderBy">Object of type Class BaseOrderBy containing a list of sort orders and attributes.</param>
        /// <returns>The @see String object containing the SQL to be inserted into the prepared statement reflecting the Order By request</returns>
        public string buildOrderCriteria(IBaseOrderBy orderBy)
        {
			var sortOrder = new System.Text.StringBuilder("");

            if (orderBy != null)
            {
                var orderList = orderBy.Criteria;

                if (orderList != null && orderList.Count > 0)
                {
                    // The leading space lets this be appended directly after a table name or WHERE
                    // clause. Both ASC and DESC sort on LOWER(column), so ordering ignores case.
                    sortOrder.Append(" ORDER BY ");
                    for (var i = 0; i < orderList.Count; i++)
                    {
                        var order = orderList[i];
                        string sql;
                        switch (order.Order)
                        {
                            case OrderBy.ASCENDING:
                                sql = LOWER + order.Column + ") ASC";
                                break;
                            case OrderBy.DESCENDING:
                                sql = LOWER + order.Column + ") DESC";
                                break;
                            // Any order value other than ASCENDING or DESCENDING sorts ascending.
                            default:
                                sql = LOWER + order.Column + ") ASC";
                                break;
                        }
                        sortOrder.Append(sql);
                        if (i != orderList.Count - 1)
                        {
                            if (!string.IsNullOrEmpty(sql))
                            {
                                sortOrder.Append(COMMA);
                            }
                        }
                    }
                }
            }

            return sortOrder.ToString();
        }

        /// <summary>
        /// Two text terms and one icon give "(LOWER(agency) LIKE ? OR LOWER(agency) LIKE ?) AND
        /// (iconIndex = ?)". Column names are unqualified, so they must be unambiguous in the
        /// query.
        /// </summary>
        public string buildClassicSearch(List<string> textSearch, List<string> iconId)
        {
			var search = new System.Text.StringBuilder();
            if (textSearch != null && textSearch.Count > 0)
            {
                search.Append('(');
                for (int i = 0; i < textSearch.Count; i++)
                {
                    search.Append("LOWER(agency) LIKE ?");
                    if (i + 1 != textSearch.Count)
                    {
                        search.Append(" OR ");
                    }
                }
                search.Append(')');
            }
            if(iconId != null && iconId.Count > 0)
            {
                if(search.Length > 0)
                {
                    search.Append(AND);
                }
                search.Append('(');
                for (int i = 0; i < iconId.Count; i++)
                {
                    search.Append("iconIndex = ?");
                    if (i + 1 != iconId.Count)
                    {
                        search.Append(" OR ");
                    }
                }
                search.Append(')');
            }
            return search.ToString();
        }

		/// <summary>
		/// This method fills a prepared statement for classic queries 
		/// </summary>
		public PreparedStatement buildClassicSearchPreparedStatement(PreparedStatement preparedStatement, List<string> textSearch, List<string> iconId)
		{
			if (preparedStatement == null)
			{
				throw new DaoException("Parameter is null", new ArgumentNullException("preparedStatement", "Parameter may not be null"));
			}

			// Text parameters go first and icon ids second, matching the placeholder order of
			// buildClassicSearch. Text is always a lower-cased prefix match, while icon ids are
			// passed unchanged. A null entry in textSearch throws.
			if (textSearch != null)
			{
				foreach (var s in textSearch)
				{
                    preparedStatement.AddParameter(s.ToLowerInvariant() + '%');
				}
			}
            if(iconId != null)
            {
                foreach (var s in iconId)
                {
                    preparedStatement.AddParameter(s);
                }
            }
			return preparedStatement;
		}
	}
}
