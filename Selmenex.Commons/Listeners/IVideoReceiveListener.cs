/*
 * Video start passes a uri string; stop passes nothing.
 */
namespace Selmenex.Commons.Listeners {
  public interface IVideoReceiveListener {
    void onVideoStart(string uri);
    void onVideoStop();
  }
}
