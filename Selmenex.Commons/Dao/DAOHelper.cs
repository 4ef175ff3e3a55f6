/*
 * Builds the data-access plumbing: one shared database object created on demand, fluent builders
 * that collect ORDER BY and filter criteria for endpoint and talkgroup queries, and a statement
 * wrapper that binds parameters in list order. DatabaseFactoryImpl gets the single instance from
 * DotNetDbFactory and calls init() before caching it, and its parameterless getDatabase works only
 * after that has happened. The builders only record column names and options. BaseDatabaseWorker
 * turns an order list into an ORDER BY clause and a filter list into LIKE placeholders with
 * matching parameters, which are added to a PreparedStatement and run through the connection's
 * command.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Session;

namespace Selmenex.Commons.Dao
{
	internal sealed class DatabaseFactoryImpl
	{

		/// <summary>
		/// Shared by both getDatabase overloads. It stays null until an init() call has returned
		/// without throwing, so after a failed start the next getDatabase(user) call tries again.
		/// </summary>
		private static IDatabase mDatabase;

		private static readonly object mLock = new object();

		private DatabaseFactoryImpl() { /* no instantiation permitted */ }

		/// <summary>
		/// After the first success, every call returns the same cached instance, whatever user is
		/// passed. The lock stops two first callers from both running init().
		/// </summary>
		public static IDatabase getDatabase(string user)
		{
			// One caller at a time, and the database is kept only once init() succeeded.
			lock (mLock)
			{
				if(mDatabase == null)
				{
					IDatabase database = DotNetDbFactory.getInstance(user);
					database.init();
					mDatabase = database;
				}
				return mDatabase;
			}
		}

		/// <summary>
		/// Needs getDatabase(user) to have succeeded earlier; while the field is still null this
		/// throws ServiceRuntimeException.
		/// </summary>
		public static IDatabase getDatabase()
		{
			if (mDatabase != null) return mDatabase;
			throw new ServiceRuntimeException("Database not created: call the other override to create.");
		}
	}
	/// <summary>
	/// Supplies the one database implementation: DOTNET_IMPL is passed to the inherited
	/// createClass, and the result is kept in a nested class's static readonly field, so every
	/// caller gets the same object.
	/// </summary>
	public class DotNetDbFactory : BaseFactory
    {
        private const String DOTNET_IMPL = "Selmenex.Commons.Dao.Impl.DotNetDatabaseImpl";

        /// <summary>
        /// Using the Initialization-On-Demand Holder idiom http://en.wikipedia.org/wiki/Singleton_pattern
        /// </summary>
        public static IDatabase getInstance(string user)
        {
            // Any exception raised while getting the instance is rethrown wrapped in a
            // DaoException. A type initializer that has failed once keeps failing on later
            // accesses, so the wrapper is thrown again on each call.
            try
            {
                return SingletonHolder.INSTANCE;
            }
            catch (Exception e)
            {
                throw new DaoException(e);
            }
        }

		private static class SingletonHolder
        {
            internal static readonly IDatabase INSTANCE = (IDatabase)createClass(DOTNET_IMPL);
        }

        /// <summary>
        /// Connection string for a shared-cache in-memory SQLite database; connections in one
        /// process that open this URI see the same data.
        /// </summary>
        public const String CONN_STR = "FullUri=file::memory:?cache=shared;Version=3";
    }
    /// <summary>
    /// Each orderBy call appends one criterion and returns this, so calls chain. buildOrderCriteria
    /// emits them in call order wrapped in LOWER(), e.g.
    /// orderByAgencyName(ASCENDING).orderByEndpointName(DESCENDING) gives " ORDER BY
    /// LOWER(blocked_endpoint.agency) ASC, LOWER(blocked_endpoint.endpoint_name) DESC".
    /// </summary>
    public class BlockedEndpointOrderBy : IBaseOrderBy
    {
        public List<OrderCriteria> Criteria { get; } = new List<OrderCriteria>();

        public BlockedEndpointOrderBy orderByEndpointName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "blocked_endpoint.endpoint_name"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
        public BlockedEndpointOrderBy orderByAgencyName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "blocked_endpoint.agency"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
    }
    /// <summary>
    /// Columns are qualified with "endpoints.", so the query these criteria go into must reach that
    /// table under that name. Calling the same method twice adds a second sort key on the same
    /// column.
    /// </summary>
    public class EndpointOrderBy : IBaseOrderBy
    {
        public List<OrderCriteria> Criteria { get; } = new List<OrderCriteria>();

        public EndpointOrderBy orderByEndpointName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "endpoints.endpoint_name"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
        public EndpointOrderBy orderByAgencyName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "endpoints.agency"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
        public EndpointOrderBy orderByTalkgroupEnabled(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "endpoints.talkgroup_enabled"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
    }
    /// <summary>
    /// Criteria are kept in call order. fillSearchCriteria adds parameters in the same order, which
    /// keeps them aligned with the placeholders from buildSearchCriteria.
    /// </summary>
    public class EndpointFilter
    {
        /// <summary>
        /// getFilters returns this list itself. For each entry, buildSearchCriteria writes
        /// "LOWER(column) LIKE ?" and joins it to the next entry with this entry's Operator, so the
        /// last entry's Operator is never written.
        /// </summary>
        private List<FilterCriteria> mCriteria = new List<FilterCriteria>();

        public List<FilterCriteria> getFilters()
        {
            return mCriteria;
        }

        public EndpointFilter addAgencyFilter(String search, FilterMatcher matcher, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "endpoints.agency",
                Search = search,
                Matcher = matcher,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
        public EndpointFilter addEndpointNameFilter(String search, FilterMatcher matcher, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "endpoints.endpoint_name",
                Search = search,
                Matcher = matcher,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
        /// <summary>
        /// The number becomes text under EXACT, so addIconIndexFilter(5, op) yields
        /// LOWER(endpoints.iconIndex) LIKE ? bound to "5", which matches on the column's text form.
        /// </summary>
        public EndpointFilter addIconIndexFilter(int search, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "endpoints.iconIndex",
                Search = search.ToString(),
                Matcher = FilterMatcher.EXACT,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
        public EndpointFilter addIconIndexFilter(String search, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "endpoints.iconIndex",
                Search = search,
                Matcher = FilterMatcher.EXACT,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
        /// <summary>
        /// Convert.ToInt32 maps true to 1 and false to 0, so the bound parameter is "1" or "0".
        /// </summary>
        public EndpointFilter addControllableFilter(bool isControllable, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "endpoints.controllable",
                Search = Convert.ToInt32(isControllable).ToString(),
                Matcher = FilterMatcher.EXACT,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
        public EndpointFilter addTalkgroupCapableFilter(bool isTalkgroupCapable, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "endpoints.talkgroup_enabled",
                Search = Convert.ToInt32(isTalkgroupCapable).ToString(),
                Matcher = FilterMatcher.EXACT,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
    }
    /// <summary>
    /// One WHERE condition. fillSearchCriteria lower-cases Search and adds wildcards according to
    /// Matcher (START gives "abc%", END "%abc", ANY "%abc%", EXACT "abc"), and Operator joins this
    /// condition to the one after it.
    /// </summary>
    public class FilterCriteria
    {
        public FilterMatcher Matcher { get; set; }

        public string Search { get; set; }

        public string Column { get; set; }

        public Operator Operator { get; set; }
    }
    public class OrderCriteria
    {
        public string Column { get; set; }

        public OrderBy Order { get; set; }
    }
    public class PreparedStatement
    {
        /// <summary>
        /// Values in the order they bind to the ? placeholders in Text; each Execute method adds
        /// them to the command from first to last.
        /// </summary>
        private List<object> parms;

        private IDatabaseConnection theCon;

        /// <summary>
        /// A null connection throws ArgumentNullException, while sql and parameters may be null.
        /// The array's elements are copied into a new list, so replacing array slots later does not
        /// change the statement.
        /// </summary>
        public PreparedStatement(IDatabaseConnection con, string sql = null, object[] parameters = null)
        {
            if (con == null)
                throw new ArgumentNullException("You must pass in a valid connection");
            theCon = con;
            Text = sql;
            parms = new List<object>();
            if (parameters != null) parms.AddRange(parameters);
        }

        public IDatabaseConnection Connection
        {
            get { return theCon; }
        }

        public string Text { get; set; }

        internal List<object> Parameters
        {
            get { return parms; }
        }

        /// <summary>
        /// Appends one value and returns its zero-based position, e.g. the third call on an empty
        /// statement returns 2.
        /// </summary>
        public int AddParameter(object parm)
        {
            if (parms == null)
                parms = new List<object>();
            parms.Add(parm);
            return parms.Count - 1;
        }


        /// <summary>
        /// A negative index appends as AddParameter does. Otherwise the list is padded with nulls
        /// up to index before the value is set: with two parameters, SetParameterAt(x, 4) adds
        /// nulls at 2, 3 and 4, then puts x at 4, leaving five entries.
        /// </summary>
        public void SetParameterAt(object parm, int index)
        {
            if(index < 0)
            {
                AddParameter(parm);
            }
            else
            {
                if (parms == null)
                    parms = new List<object>();
                for(int i = parms.Count; i <= index; i++)
                {
                    parms.Add(null);
                }
                parms[index] = parm;
            }
        }

        /// <summary>
        /// Executes an NON query
        /// </summary>
        /// <returns>the number of rows effected</returns>
        public int ExecuteNonQuery()
        {
            int retVal = -1;
            // Each call builds a new command from Text and the current parameters, so the same
            // statement can run again after its parameters change.
            using (var cmd = theCon.CreateCommand(Text))
            {
                if (parms != null)
                {
                    foreach (var p in parms)
                    {
                        cmd.AddParameter(p);
                    }
                }
                retVal = cmd.ExecuteNonQuery();
            }
            return retVal;
        }

        public IDatabaseReader ExecuteQuery()
        {
            using (var cmd = theCon.CreateCommand(Text))
            {
                if (parms != null)
                {
                    foreach (var p in parms)
                    {
                        cmd.AddParameter(p);
                    }
                }
                return cmd.ExecuteQuery();
            }
        }

        /// <summary>
        /// Returns the command's scalar result unchanged; recordExists counts it as a hit only when
        /// it is a long greater than zero.
        /// </summary>
        public Object ExecuteScalar()
        {
            using (var cmd = theCon.CreateCommand(Text))
            {
                if (parms != null)
                {
                    foreach (var p in parms)
                    {
                        cmd.AddParameter(p);
                    }
                }
                return cmd.ExecuteScalar();
            }
        }
    }
    public class TalkgroupEndpointOrderBy : IBaseOrderBy
    {
        public List<OrderCriteria> Criteria { get; } = new List<OrderCriteria>();

        public TalkgroupEndpointOrderBy orderByEndpointName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "talkgroup_endpoint.endpoint_name"
            };
            Criteria.Add(orderCriteria);
            return this;
        }

        public TalkgroupEndpointOrderBy orderByAgencyName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "talkgroup_endpoint.agency"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
    }

    public class TalkgroupOrderBy : IBaseOrderBy
    {
        public List<OrderCriteria> Criteria { get; } = new List<OrderCriteria>();

        public TalkgroupOrderBy orderByTalkgroupName(OrderBy orderBy)
        {
            var orderCriteria = new OrderCriteria()
            {
                Order = orderBy,
                Column = "talkgroup.talkgroup_name"
            };
            Criteria.Add(orderCriteria);
            return this;
        }
    }
    /// <summary>
    /// Collects criteria on talkgroup columns for buildSearchCriteria and fillSearchCriteria; each
    /// add call appends one entry and returns this.
    /// </summary>
    public class TalkgroupFilter
    {
        private List<FilterCriteria> mCriteria = new List<FilterCriteria>();

        public List<FilterCriteria> getFilters()
        {
            return mCriteria;
        }

        public TalkgroupFilter addNameFilter(String search, FilterMatcher matcher, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "talkgroup.talkgroup_name",
                Search = search,
                Matcher = matcher,
                Operator = @operator
            };

            mCriteria.Add(addFilter);
            return this;
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", and START with lower-casing makes the bound
        /// parameter "true%" or "false%".
        /// </summary>
        public TalkgroupFilter addActiveFilter(bool active, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "talkgroup.talkgroup_active",
                Search = active.ToString(),
                Matcher = FilterMatcher.START,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }

        /// <summary>
        /// Search is the enum member's name, which fillSearchCriteria lower-cases and follows with
        /// %, so it matches column values that begin with that name.
        /// </summary>
        public TalkgroupFilter addTypeFilter(Data.Incident.EType type, Operator @operator)
        {
            var addFilter = new FilterCriteria()
            {
                Column = "talkgroup.type",
                Search = type.ToString(),
                Matcher = FilterMatcher.START,
                Operator = @operator
            };
            mCriteria.Add(addFilter);
            return this;
        }
    }
}
