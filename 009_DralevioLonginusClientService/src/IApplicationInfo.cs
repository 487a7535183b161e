/*
 * Describes one application: executable, name, screen-usage flag and run state.
 */
namespace Dralevio.Longinus.Client.Service
{
	public interface IApplicationInfo
	{
		string Executable { get; set; }
		string Name { get; set; }
		bool ScrSvrForUsage { get; set; }
		e_ApplicationState State { get; set; }
	}
}
