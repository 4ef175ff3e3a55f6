/*
 * Two connectives, AND valued 0 and OR valued 1.
 */
namespace Selmenex.Commons.Dao {
  public enum Operator {
    AND,
    OR
  }
}
