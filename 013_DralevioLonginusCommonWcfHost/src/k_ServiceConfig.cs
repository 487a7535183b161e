namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// Configuration of one service added to a host of an IWcfHost
  /// </summary>
  public class k_ServiceConfig {
  }
}
