/*
 * Keeps XML event listeners, hands an XmlEventMessage to notifyListeners, and offers clean and
 * shutdown with a reason.
 */
using Selmenex.Commons.Xml;
using System;

namespace Selmenex.Commons.Service {
  public interface IQueueManagement {
    void register(IXmlMessageEventListener listener);
    bool removeListener(IXmlMessageEventListener listener);
    void clean();
    void notifyListeners(XmlEventMessage message);
    void shutdown(String reason);
  }
}
