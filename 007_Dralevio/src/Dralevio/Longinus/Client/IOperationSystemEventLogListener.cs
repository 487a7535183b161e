using Dralevio.Configuration;

namespace Dralevio.Longinus.Client
{
    /// <summary>
    /// Interface for OS Event Log Listener.
    /// </summary>
    public interface IOperationSystemEventLogListener
    {
        /// <summary>
        /// Stops the listener.
        /// </summary>
        void Stop();
    }
}
