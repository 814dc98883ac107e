/*
 * Lists the kinds of licence, with implicit values from zero in declaration order.
 */
using System.Windows;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities {
  /// <summary>
  /// Licence type
  /// </summary>
  public enum LicType {
    Trial,
    Partner,
    Customer,
    Provisional,
    Training,
    Subscription
  }
}
