/*
 * Outcome callback: onSuccess carries nothing, and onFailure carries a SessionException.
 */
namespace Selmenex.Commons.Session {
  public interface ITalkgroupCompletionListener {
    void onSuccess();
    void onFailure(SessionException exception);
  }
}
