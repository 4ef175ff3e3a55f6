/*
 * Wraps a System.Data.SQLite command behind IDatabaseCommand. SQL text is set at construction or
 * through CommandText, and parameters are appended by position. Each execute call logs the failing
 * SQL at Error level and rethrows the failure as a DaoException wrapping the original exception.
 * Queries return the SQLite reader wrapped in a DotNetDatabaseReader.
 */
using System;
using System.Data.SQLite;
using Selmenex.Util;

namespace Selmenex.Commons.Dao.Impl
{
    class DotNetDbCommand : IDatabaseCommand
    {
        private SQLiteCommand cmd;
        /// <summary>
        /// Shared by every instance and created by the first constructor call, so later
        /// constructors reuse it.
        /// </summary>
        private static Log logger;

        internal DotNetDbCommand(SQLiteConnection con, String sql = null)
        {
            cmd = con.CreateCommand();
            cmd.CommandText = sql;
            if (logger == null)
            {
                logger = LogFactory.Create("DotNetDbCommand", LogFactory.CreateType);
            }
        }

        public void Dispose()
        {
            cmd.Dispose();
            // With the field cleared, Dispose must be the last call on this object; any later
            // member dereferences null.
            cmd = null;
        }

        public String CommandText
        {
            set { cmd.CommandText = value; }
            get { return cmd.CommandText; }
        }

        public int ExecuteNonQuery()
        {
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // The static level check skips the write when Error logging is off; the
                // DaoException is thrown either way.
                if (Log.IsLevelEnabled(LogLevel.Error))
                {
                    logger.Write(LogLevel.Error, "ExecuteNonQuery: " + CommandText, e);
                }
                throw new DaoException(e);
            }
        }

        public object ExecuteScalar()
        {
            try
            {
                return cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                if (Log.IsLevelEnabled(LogLevel.Error))
                {
                    logger.Write(LogLevel.Error, "ExecuteScalar: " + CommandText, e);
                }
                throw new DaoException(e);
            }
        }

        public IDatabaseReader ExecuteQuery()
        {
            try
            {
                // The open SQLite reader is handed back inside a DotNetDatabaseReader.
                return new DotNetDatabaseReader(cmd.ExecuteReader());
            }
            catch (Exception e)
            {
                if (Log.IsLevelEnabled(LogLevel.Error))
                {
                    logger.Write(LogLevel.Error, "ExecuteQuery: " + CommandText, e);
                }
                throw new DaoException(e);
            }
        }

        public void AddParameter(object value)
        {
            // Passing a null name adds an unnamed parameter, so values bind to placeholders in the
            // order AddParameter is called.
            cmd.Parameters.AddWithValue(null, value);
        }
    }
}
