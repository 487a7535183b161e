using System.ServiceModel;
using System.ServiceModel.Web;


namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// Wcf interface for the Longinus WcfHostService
  /// </summary>
  [ServiceContract]
  public interface IWcfHostService {
    /// <summary>
    /// Get a list with info for the services provided the specified bindings
    /// </summary>
    /// <param name="ae_BindingMask">
    /// Bindings mask for the bindings supported by the services
    /// </param>
    /// <returns>
    /// List with service infos
    /// </returns>
    [WebGet(UriTemplate = "ServiceInfos?BindingMask={ae_BindingMask}")]
    [OperationContract]
    k_ServiceInfo[] GetServiceInfos(e_Binding ae_BindingMask);
    /// <summary>
    /// Check if there are any services available to this server
    /// </summary>
    /// <returns>
    /// True when there are services available, false otherwisw
    /// </returns>
    [OperationContract]
    bool HasServiceInfos();
  }
}
