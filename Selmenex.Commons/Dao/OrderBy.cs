/*
 * Sort direction, with ASCENDING as 0 and DESCENDING as 1.
 */
namespace Selmenex.Commons.Dao {
  public enum OrderBy {
    ASCENDING,
    DESCENDING
  }
}
