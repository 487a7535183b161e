namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// One host or service created through an IWcfHost
  /// </summary>
  public interface IService {
  }
}
