/*
 * Handler with init, start returning a bool, and stop, plus onMessage for strings.
 */
namespace Selmenex.Commons.Service {
  public interface IMessageHandler {
    void onMessage(string message);
    void init();
    bool start();
    void stop();
  }
}
