namespace Selmenex.Commons.Data {
  /// <summary>
  /// Kind of audio reported to listeners: transmit, ICOM, or unknown.
  /// </summary>
  public enum AudioType {
    TX,
    ICOM,
    UNKNOWN
  }
}
