namespace USBCCM
{
  /// <summary>
  /// Receive steps follow the block order: length, number, title, data, then end of transmission.
  /// </summary>
  public enum KWPState {LENGTH, NUMBER, TITLE, DATA, EOT};
}
