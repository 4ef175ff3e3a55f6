/*
 * Handshake outcome; NONE is 0, so it is default(HandshakeState).
 */
namespace Selmenex.Commons.Session {
  public enum HandshakeState {
    NONE,
    COMPLETED,
    ERROR
  }
}
