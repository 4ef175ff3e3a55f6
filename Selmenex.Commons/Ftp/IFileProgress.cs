/*
 * Transfer callbacks giving the IncidentFile with a percent value, or on a state change.
 */
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Ftp {
  public interface IFileProgress {
    void onProgress(IncidentFile incidentFile, int percentComplete);
    void onStateChange(IncidentFile incidentFile);
  }
}
