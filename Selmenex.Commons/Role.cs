/*
 * Roles with ANY first, making it 0 and the default value.
 */
namespace Selmenex.Commons {
  public enum Role {
    ANY,
    COMMAND,
    TEAM
  }
}
