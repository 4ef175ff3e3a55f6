/*
 * Internal step that runs a handshake over an IEPSession.
 */
namespace Selmenex.Commons.Service {
  internal interface IHandshake {
    void handshake(IEPSession session);
  }
}
