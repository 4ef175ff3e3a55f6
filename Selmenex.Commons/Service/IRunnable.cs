/*
 * One parameterless run method; IApiSocket extends it.
 */
namespace Selmenex.Commons.Service {
  public interface IRunnable {
    void run();
  }
}
