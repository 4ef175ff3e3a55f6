namespace Selmenex.Commons.Data {
  /// <summary>
  /// Kind of audio reported to listeners: transmit, ICOM, or unknown; RADIO names the radio
  /// conduit that audioSelect may select.
  /// </summary>
  public enum AudioType {
    TX,
    ICOM,
    UNKNOWN,
    RADIO
  }
}
