/*
 * Opens a connection to a shared-cache SQLite in-memory database, so all connections in the
 * process see one database, retrying while it is locked. Each command it creates gets that same
 * connection, and disposing this object disposes the connection.
 */
using System.Data.SQLite;
using System.Threading;
using System;


namespace Selmenex.Commons.Dao.Impl
{
    internal class DotNetDbConnection : IDatabaseConnection
    {
        private SQLiteConnection con;

        public DotNetDbConnection() {
            /* we need to retry opening since in-memory databases work with locks instead of messages */
            int tries = 8;
            int waitMs = 50;
            this.con = new SQLiteConnection("FullUri=file::memory:?cache=shared;Version=3");
            while (true)
            {
                try
                {
                    this.con.Open();
                }
                catch (SQLiteException ex)
                {
                    if (ex.Message.Contains("database is locked") && --tries >= 0)
                    {
                        Thread.Sleep(waitMs);
                        continue;
                    }
                    // Any other error, or the last lock error, disposes the unopened connection
                    // before rethrowing, so it does not leak.
                    this.con.Dispose();
                    throw;
                }
                break;
            }
        }
        public IDatabaseCommand CreateCommand(String sql = null)
        {
            return new DotNetDbCommand(this.con, sql);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.con.Dispose();
                this.con = null;
            }
        }

    }
}
