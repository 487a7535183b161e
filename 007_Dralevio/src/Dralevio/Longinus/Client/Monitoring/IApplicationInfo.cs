/*
 * Read-write view of a monitored application: Executable, UniqueName, ScrSvrForUsage and its
 * e_ApplicationState.
 */
namespace Dralevio.Longinus.Client.Monitoring
{
    public interface IApplicationInfo
    {
        string Executable { get; set; }
        string UniqueName { get; set; }
        bool ScrSvrForUsage { get; set; }
        e_ApplicationState State { get; set; }
    }
}
