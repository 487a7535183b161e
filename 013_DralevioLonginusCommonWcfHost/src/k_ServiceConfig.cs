using System;

namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// Configuration of one service added to a host of an IWcfHost
  /// </summary>
  public class k_ServiceConfig {
    /// <summary>
    /// The service contract (an interface the host's object implements)
    /// </summary>
    public Type Contract { get; set; }
    /// <summary>
    /// The binding the service is reached by
    /// </summary>
    public e_Binding Binding { get; set; }
    /// <summary>
    /// The service's address, relative to the WcfHost's base address
    /// </summary>
    public string Address { get; set; }
  }
}
