/*
 * Names four match modes, START, END, EXACT and ANY, valued 0 to 3 in the order listed.
 */
namespace Selmenex.Commons.Dao {
  public enum FilterMatcher {
    START,
    END,
    EXACT,
    ANY
  }
}
