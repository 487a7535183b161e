namespace SiteKiosk.Remote.Client
{
	/// <summary>The host's view of the terminal sessions.</summary>
	public interface ITerminalSessionHelper
	{
		/// <summary>Whether a session is attached to the machine's physical console.</summary>
		bool IsPhysicalConsoleExist();
	}
}
