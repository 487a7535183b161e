namespace SiteKiosk.Remote.Client
{
	/// <summary>The host's control of the operating system's session and power state.</summary>
	public interface IOsHelper
	{
		void LogoffUser();
		void Restart();
		void Shutdown();

		/// <summary>How the system installs its updates: 1 never checks, 2 notifies, 3 downloads, 4 installs them.</summary>
		int GetUpdateNotificationLevel();
	}
}
