/*
 * Kinds used by INavigationNode.Type, valued 0 to 4 in the order listed.
 */
namespace Selmenex.Commons.Data {
  public enum NodeType {
    IWS,
    CHAN,
    NAV,
    FAVORITE,
    FAVORITE_AGENCY
  }
}
