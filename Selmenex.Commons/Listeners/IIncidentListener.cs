/*
 * Told when an Incident is added or removed.
 */
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Listeners {
  public interface IIncidentListener {
    void OnIncidentAdded(Incident incident);
    void OnIncidentRemoved(Incident incident);
  }
}
