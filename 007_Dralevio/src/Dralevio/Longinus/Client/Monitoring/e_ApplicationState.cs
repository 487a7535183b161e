/*
 * Whether a monitored application runs, does not run, or is unknown; Running, value 0, is the
 * default.
 */
namespace Dralevio.Longinus.Client.Monitoring
{
    public enum e_ApplicationState
    {
        Running,
        NotRunning,
        Unknown
    }
}
