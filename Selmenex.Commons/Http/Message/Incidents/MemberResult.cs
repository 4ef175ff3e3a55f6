namespace Selmenex.Commons.Http.Message.Incidents {
  /// <summary>
  /// The outcome of an incident request for one party (see IIncidentResult).
  /// </summary>
  public class MemberResult {
  }
}
