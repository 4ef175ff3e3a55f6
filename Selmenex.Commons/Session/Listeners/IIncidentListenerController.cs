/*
 * Adds and removes XML event listeners; neither method reports whether it had any effect.
 */
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Session.Listeners {
  public interface IIncidentListenerController {
    void removeListener(IXmlMessageEventListener listener);
    void addListener(IXmlMessageEventListener listener);
  }
}
