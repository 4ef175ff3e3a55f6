/*
 * Two failure kinds; UNKNOWN is 0 and therefore the default value.
 */
namespace Selmenex.Commons {
  public enum NetworkFailureType {
    UNKNOWN,
    CONNECTIVITY_TYPE_CHANGE
  }
}
