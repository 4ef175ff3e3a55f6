/*
 * Download callbacks, each passing the IncidentFile: update, failure, removal, cancellation and
 * readiness.
 */
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Listeners {
  public interface IFileDownloadListener {
    void onUpdate(IncidentFile file);
    void onFailed(IncidentFile file);
    void onFileRemoved(IncidentFile file);
    void onCanceled(IncidentFile file);
    void onReady(IncidentFile file);
  }
}
