/*
 * Adds or removes Windows event logs by name; RemoveLog reports success.
 */
namespace Dralevio.Longinus.Client.Monitoring
{
    public interface IWindowsEventLogger
    {
        void AddLog( string as_LogName );
        bool RemoveLog( string as_Name );
    }
}
