/*
 * Runtime kinds ANDROID, JAVA and DOTNET, valued 0 to 2.
 */
namespace Selmenex.Commons {
  public enum RuntimeType {
    ANDROID,
    JAVA,
    DOTNET
  }
}
