using System.ServiceModel;

namespace Dralevio.Longinus.Client.Service
{
  [ServiceContract]
  public interface IWindowWatcher
  {
    /// <summary>Gets a list of the current top-most windows process ids.</summary>
    [OperationContract]
    int[] GetTopMostProcessIds();

  }
}
