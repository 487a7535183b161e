/*
 * Start, restart and stop operations that take startup arguments; not a WCF contract.
 */
namespace Dralevio.Longinus.Client.Service
{
  public interface IService
  {
    void Start(string[] ak_Args);
    void Restart(string[] ak_Args);
    void Stop();
  }
}
