/*
 * A disposable SQL command: set CommandText, add values through AddParameter, which takes no name,
 * then run it as a query, a non-query returning an int, or a scalar.
 */
namespace Selmenex.Commons.Dao {
  public interface IDatabaseCommand : System.IDisposable {
    string CommandText { get; set; }
    IDatabaseReader ExecuteQuery();
    int ExecuteNonQuery();
    object ExecuteScalar();
    void AddParameter(object value);
  }
}
