/*
 * Device control kinds; UNKNOWN is 0 and therefore the default value.
 */
namespace Selmenex.Commons.Data {
  public enum DevControlType {
    UNKNOWN,
    BINARY_CONTROL
  }
}
