/*
 * Session states; DISCONNECTED is 0 and the default, and AUTHENTICATING comes last at 6.
 */
namespace Selmenex.Commons {
  public enum SessionStatus {
    DISCONNECTED,
    CONNECTING,
    CONNECTED,
    RECONNECTING,
    STOPPING,
    STOPPED,
    AUTHENTICATING
  }
}
