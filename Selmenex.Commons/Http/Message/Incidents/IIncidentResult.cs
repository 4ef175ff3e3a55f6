/*
 * Pairs two MemberResult values, one for the member and one for the originator.
 */
using Selmenex.Commons.Xml.Message.Client;

namespace Selmenex.Commons.Http.Message.Incidents {
  public interface IIncidentResult {
    MemberResult MemberResult { get; }
    MemberResult OriginatorResult { get; }
  }
}
