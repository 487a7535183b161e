using System;


namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// Interface for the Longinus WcfHost
  /// </summary>
  public interface IWcfHost {
    /// <summary>
    /// List with references to all hosts & services created with this WcfHost
    /// </summary>
    IService[] Services { get; }
    /// <summary>
    /// Checks whether this WcfHost has any services
    /// </summary>
    /// <value>
    /// True when the Services property contains one or more services, false otherwise.
    /// </value>
    bool HasServices { get; }

    /// <summary>
    /// Create a new wcf host with an existing object
    /// </summary>
    /// <param name="ak_Instance">
    /// Object which implements the service contract
    /// </param>
    /// <param name="as_Name">
    /// Name of the host
    /// </param>
    void AddHost(object ak_Instance, string as_Name);
    /// <summary>
    /// Create a new wcf host with a new object
    /// </summary>
    /// <param name="ak_Type">
    /// Type of object which implements the service contract
    /// </param>
    /// <param name="ak_ConstructorParameters">
    /// Parameters to be passed to the new object created
    /// </param>
    /// <param name="as_Name">
    /// Name of the host
    /// </param>
    void AddHost(Type ak_Type, object[] ak_ConstructorParameters, string as_Name);
    /// <summary>
    /// Add a new service for a contract implemented by a specified host
    /// </summary>
    /// <param name="as_HostName">
    /// Name of the host
    /// </param>
    /// <param name="as_Name">
    /// Name of the service
    /// </param>
    /// <param name="ak_ServiceConfig">
    /// Service config for this service
    /// </param>
    void AddService(string as_HostName, string as_Name, k_ServiceConfig ak_ServiceConfig);
    /// <summary>
    /// Check if a specified service is present in this WcfHost
    /// </summary>
    /// <param name="as_HostName">
    /// Name of the host
    /// </param>
    /// <param name="as_Name">
    /// Name of the service
    /// </param>
    /// <returns>
    /// True it's present, false if it's not
    /// </returns>
    bool ContainsService(string as_HostName, string as_Name);
    /// <summary>
    /// Remove a host from the WcfHost
    /// </summary>
    /// <param name="as_Name">
    /// Name of the host
    /// </param>
    /// <returns>
    /// True if the host was removed successfully.
    /// </returns>
    bool RemoveHost(string as_Name);
    /// <summary>
    /// Remove a service for a specified host from the WcfHost
    /// </summary>
    /// <param name="as_HostName">
    /// Name of the host hosting the service
    /// </param>
    /// <param name="as_Name">
    /// Name of the service
    /// </param>
    /// <returns>
    /// True if the service was removed successfully.
    /// </returns>
    bool RemoveService(string as_HostName, string as_Name);
  }
}
