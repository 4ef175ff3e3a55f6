namespace Selmenex.Commons.Data {

  /// <summary>
  /// NULL is an enum value here, not a missing reference.
  /// </summary>
  public enum IncidentConduitType {
    NULL,
    VIDEO
  }
}
