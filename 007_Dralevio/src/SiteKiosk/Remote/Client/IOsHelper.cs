namespace SiteKiosk.Remote.Client
{
	/// <summary>The host's control of the operating system's session and power state.</summary>
	public interface IOsHelper
	{
		void LogoffUser();
		void Restart();
		void Shutdown();
	}
}
