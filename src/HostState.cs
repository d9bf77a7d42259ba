/*
 * Defines a two-value host state enumeration: DEVICE or MODULE.
 */
namespace USBCCM
{
  /// <summary>
  /// DEVICE is member zero, so it is the default value.
  /// </summary>
  public enum HostState {DEVICE, MODULE};
}
