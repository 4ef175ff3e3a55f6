/*
 * Reads query results row by row through Read, with column access by ordinal or by name, typed
 * getters for string, DateTime and bool, and IsDBNull to test a column; it is disposable and
 * enumerable.
 */
using System;

namespace Selmenex.Commons.Dao {
  public interface IDatabaseReader : IDisposable, System.Collections.IEnumerable {
    bool Read();
    int FieldCount { get; }
    bool IsDBNull(int col);
    string GetName(int col);
    string GetString(int col);
    DateTime GetDateTime(int col);
    bool GetBoolean(int col);
    object this[int ordinal] { get; }
    object this[string name] { get; }
  }

}
