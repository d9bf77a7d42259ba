namespace USBCCM
{
  /// <summary>
  /// Receive steps follow the block order: length, title, number, data, then end of transmission.
  /// </summary>
  public enum KWPState {LENGTH, TITLE, NUMBER, DATA, EOT};
}
