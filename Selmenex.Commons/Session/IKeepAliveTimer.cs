/*
 * Timer exposing its sleep length and start time as long values, a check, stop and a running flag.
 */
namespace Selmenex.Commons.Session {
  public interface IKeepAliveTimer {
    long msSleepTime();
    void checkTime();
    void stop();
    long currentStartTime();
    bool isRunning();
  }
}
