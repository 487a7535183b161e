using System;
using System.ServiceModel;

using Dralevio.Common.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Service
{
  /// <summary>Access to client machine registration data.</summary>
  [ServiceContract]
  public interface IClientRegistration
  {
    /// <summary>Retrieves client machine registration data (i.e. what client server does this machine belong to).</summary>
    /// <param name="ab_IsRegistered">If the client app is registered.</param>
    /// <param name="as_Servername">The server name for the Y13 API services.</param>
    /// <param name="ai_Port">The port number for the Y13 API services.</param>
    /// <param name="ai_WebservicesPort">The port number for the Y13 wenservices API services.</param>
    /// <param name="machineGuid">The Y13 Api guid for this machine.</param>
    /// <param name="registrationToken">The registration data for this machine.</param>
    [OperationContract()]
    void GetRegistrationData(out bool ab_IsRegistered, out string as_Servername, out int ai_Port, out int ai_WebservicesPort, out Guid machineGuid, out byte[] registrationToken);

    /// <summary>Registers this machine using the Longinus API services.</summary>
    /// <param name="as_Username">The admin username.</param>
    /// <param name="as_Password">The admin password.</param>
    /// <param name="as_Servername">The Longinus server name.</param>
    /// <param name="ai_Port">The Longinus server port number.</param>
    /// <param name="as_DisplayName">The machine display name field data.</param>
    /// <param name="as_StreetAddress">The machine street address field data.</param>
    /// <param name="as_City">The machine city address field data.</param>
    /// <param name="as_Postalcode">The machine postal code address field data.</param>
    /// <param name="as_State">The machine state address field data.</param>
    /// <param name="as_Country">THe machine country address field data.</param>
    /// <param name="as_Mobile">The machine mobile phone data.</param>
    /// <param name="ae_LicensedFeatures">The client product lincences for this machine.</param>
    /// <param name="as_RegistrationNotes">The associated registration notes.</param>
    /// <param name="ab_ReplaceIfNameExists">If the machine name already exists, should the old machine registration be overwritten?</param>
    [OperationContract]
    [FaultContractAttribute(typeof(int))]
    void Register(
      string as_Username, string as_Password, string as_Servername, int ai_Port, string as_DisplayName, string as_StreetAddress, string as_City, string as_Postalcode, string as_State, string as_Country, string as_Mobile,
      ClientProductFeatures ae_LicensedFeatures, string as_RegistrationNotes, bool ab_ReplaceIfNameExists);

    /// <summary>Unregisters this machine.</summary>
    /// <param name="as_Username">The machine admin username.</param>
    /// <param name="as_Password">The machine admin password.</param>
    [OperationContract]
    [FaultContractAttribute(typeof(int))]
    void Unregister(string as_Username, string as_Password);

    /// <summary>Attempts to remove the registration data from the local config file.</summary>
    /// <returns>If the update was sucessful.</returns>
    [OperationContract]
    bool RemoveRegistrationData();

    /// <summary>Applies and saves the dialup info to the local configuration files</summary>
    /// <param name="ak_Info">THe wanted dialup connection settings.</param>
    [OperationContract]
    void SetDialupInfo(k_DialupConnectionInfo ak_Info);

    /// <summary>Applies and saves the dialup info to the local configuration files as well as setting the autodial.</summary>
    /// <param name="ak_Info">THe wanted dialup connection settings.</param>
    /// <param name="ab_EnableAutodial">If autodial should be enabled.</param>
    [OperationContract]
    void SetDialupInfoAndAutoDial(k_DialupConnectionInfo ak_Info, bool ab_EnableAutodial);

    /// <summary>Tries to get the current dialup connect settings.</summary>
    /// <param name="ak_Info">The current dialup connection settings.</param>
    [OperationContract]
    bool TryGetDialupInfo(out k_DialupConnectionInfo ak_Info);

    /// <summary>Tries to get the current dialup connection settings as well as the autodial setting.</summary>
    /// <param name="ak_Info">The current dialup connection settings.</param>
    /// <param name="ab_EnableAutodial">The current autodial value.</param>
    [OperationContract]
    bool TryGetDialupInfoAndAutoDial(out k_DialupConnectionInfo ak_Info, out bool ab_EnableAutodial);
  }
}
