using System;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Service
{
  /// <summary>License functions so admin service can license client node without restarting client service.</summary>
  [ServiceContract]
  public interface ILicenseManager
  {
    /// <summary>Checks if there is a license is installed (by simply making sure there is a license name defined) .</summary>
    /// <returns>If there is a valid license.</returns>
    [OperationContract()]
    bool LicenseIsValid();

    /// <summary>Attempts to get the license for the client node.</summary>
    /// <param name="as_Name">The user name found in the config file.</param>
    /// <param name="as_Key">The license key.</param>
    /// <param name="ai_ClientNumber">The client number.</param>
    /// <param name="ar_ValidityEndMonth">If the license has an end date.</param>
    /// <returns>If the license could be read.</returns>
    [OperationContract()]
    bool TryGetLicense(out string as_Name, out string as_Key, out int ai_ClientNumber, out DateTime? ar_ValidityEndMonth);

    /// <summary>Try to set the license.</summary>
    /// <param name="as_Name">The user name found in the config file.</param>
    /// <param name="as_Key">The license key.</param>
    /// <param name="ab_CheckValidityFirst">If we should try to validate the license first.</param>
    /// <returns>If the license could be saved.</returns>
    [OperationContract()]
    bool TrySetLicense(string as_Name, string as_Key, bool ab_CheckValidityFirst);
  }
}
