/*
 * Reports incident creation with the new Incident, or an error as a UserMessage.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Listeners {
  public interface ICreateIncidentListener {
    void onCreate(Incident incident);
    void onError(UserMessage message);
  }
}
