/*
 * Three run states an application can report, including Unknown.
 */
namespace Dralevio.Longinus.Client.Service
{
	public enum e_ApplicationState
	{
		Running,
		NotRunning,
		Unknown
	}
}
