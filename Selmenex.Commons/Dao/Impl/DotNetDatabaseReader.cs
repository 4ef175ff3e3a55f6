/*
 * Adapts a System.Data.Common DbDataReader to the IDatabaseReader interface by passing each member
 * straight to the wrapped reader, so callers read rows, column names and values without touching
 * the provider type. The wrapper owns the reader, and disposing the wrapper disposes it.
 */
using System;
using System.Collections;
using System.Data.Common;

namespace Selmenex.Commons.Dao.Impl
{
    internal class DotNetDatabaseReader : IDatabaseReader
    {
        private DbDataReader rdr;
        internal DotNetDatabaseReader(DbDataReader reader)
        {
            this.rdr = reader;
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the public Dispose path, where managedToo is true, releases the reader; a false
        /// argument does nothing because this class holds no unmanaged resources of its own.
        /// </summary>
        protected virtual void Dispose(bool managedToo)
        {
            if (managedToo)
                this.rdr.Dispose();
        }
        public IEnumerator GetEnumerator()
        {
             return this.rdr.GetEnumerator();
        }
        /// <summary>
        /// Must return true before any column accessor is used; each call moves to the next row and
        /// returns false after the last one.
        /// </summary>
        public bool Read()
        {
            return this.rdr.Read();
        }
        public int FieldCount
        {
            get { return this.rdr.FieldCount; }
        }
        public bool IsDBNull(int col)
        {
            return this.rdr.IsDBNull(col);
        }
        public String GetName(int col)
        {
            return this.rdr.GetName(col);
        }
        public String GetString(int col)
        {
            return this.rdr.GetString(col);
        }
        public DateTime GetDateTime(int col)
        {
            return this.rdr.GetDateTime(col);
        }
        public bool GetBoolean(int col)
        {
             return this.rdr.GetBoolean(col);
        }
        public Object this[int ordinal]
        {
            get { return this.rdr[ordinal]; }
        }
        public Object this[String name]
        {
            get { return this.rdr[name]; }
        }
    }
}
