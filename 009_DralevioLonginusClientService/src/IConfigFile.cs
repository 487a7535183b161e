/*
 * Exposes the default configuration file over WCF as raw bytes: reading waits for a reply, writing
 * does not.
 */
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Service
{
  /// <summary>Interface for updating a configuration file.</summary>
  [ServiceContract]
  public interface IConfigFile
  {
    [OperationContract()]
    byte[] ReadDefaultConfigFile();

    /// <summary>
    /// One-way call: the caller gets no reply, so a failed write is not reported back.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void WriteDefaultConfigFile(byte[] ak_Content);
  }
}
