/*
 * A disposable connection that creates commands; the sql argument is null when omitted.
 */
namespace Selmenex.Commons.Dao {
  public interface IDatabaseConnection : System.IDisposable {
    IDatabaseCommand CreateCommand(string sql = null);
  }
}
