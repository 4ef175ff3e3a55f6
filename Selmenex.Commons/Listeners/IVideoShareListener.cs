/*
 * Reports a ready stream as a string, or an error as a UserMessage.
 */
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Listeners {
  public interface IVideoShareListener {
    void onStreamReady(string stream);
    void onError(UserMessage message);
  }
}
