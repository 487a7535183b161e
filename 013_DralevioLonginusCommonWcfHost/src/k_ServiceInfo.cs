namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// Description of one service, as IWcfHostService returns it
  /// </summary>
  public class k_ServiceInfo {
  }
}
