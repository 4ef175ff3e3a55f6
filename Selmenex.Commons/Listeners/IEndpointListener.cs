/*
 * Receives an Endpoint when it is added, removed or updated.
 */
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Listeners {
  public interface IEndpointListener {
    void OnEndpointAdded(Endpoint endpoint);
    void OnEndpointRemoved(Endpoint endpoint);
    void OnEndpointUpdated(Endpoint endpoint);
  }
}
