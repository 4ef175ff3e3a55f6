namespace Selmenex.Commons.Data {

  /// <summary>
  /// NULL is an enum value here, not a missing reference. ALL asks for conduits of every type.
  /// </summary>
  public enum IncidentConduitType {
    NULL,
    VIDEO,
    ALL
  }
}
