/*
 * Share callbacks passing the IncidentFile on completion, failure and update.
 */
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Listeners {
  public interface IFileShareListener {
    void onCompleted(IncidentFile incidentFile);
    void onFailed(IncidentFile incidentFile);
    void onUpdate(IncidentFile incidentFile);
  }
}
