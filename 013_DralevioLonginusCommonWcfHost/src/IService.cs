using System;

namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// One host or service created through an IWcfHost
  /// </summary>
  public interface IService {
    /// <summary>
    /// Name of the host
    /// </summary>
    string HostName { get; }
    /// <summary>
    /// Name of the service; null for the host itself
    /// </summary>
    string Name { get; }
    /// <summary>
    /// Where the service is reached; null for the host itself
    /// </summary>
    Uri Address { get; }
  }
}
