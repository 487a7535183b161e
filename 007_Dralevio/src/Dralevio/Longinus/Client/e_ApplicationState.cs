/*
 * Application states; Working and NotWorking alias Running and NotRunning.
 */
namespace Dralevio.Longinus.Client
{
    public enum e_ApplicationState
    {
        Running,
        NotRunning,
        Unknown,
        NotMonitored,
        Working = Running,
        NotWorking = NotRunning
    }
}
