using Dralevio.Common;
using Dralevio.Longinus.Client.Monitoring;
using Dralevio.Longinus.Common.JobSystem;

namespace SiteKiosk.Remote.Client.SiteKiosk
{
	/// <summary>
	/// The kiosk browser as a tracked application. It is named after the job that enforces its
	/// settings and has no executable: the browser reports its sessions itself, so no watchdog rule
	/// starts or watches it. Its configuration is the JSON file in its installation folder.
	/// </summary>
	public class SiteKioskApplicationConfiguration : k_ApplicationConfiguration
	{
		/// <summary>The environment variable that names the installation folder.</summary>
		public const string SiteKioskPathEnvironmentVariable = "KioskPath";
		public const string SiteKioskPath = "%" + SiteKioskPathEnvironmentVariable + "%";

		/// <summary>The local setting (key path, value name) that names the installation folder.</summary>
		public const string AppSettingssPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dralevio\Kiosk";
		public const string SiteKioskInstallationFolder = "InstallDir";

		private const string ConfigFileName = "kiosk.json";

		public SiteKioskApplicationConfiguration(IEnvironmentDescription ak_Environment)
		{
			DisplayName = nameof(SystemJobs.EnforceSiteKioskSettings);
			Start = false;
			SendSessionCommands = false;
			SecondConfigPath = ak_Environment.ExpandPath(SiteKioskPath + "/" + ConfigFileName);
		}

		/// <summary>The configuration the browser starts with, read for its features.</summary>
		public string DefConfigPath => SecondConfigPath;

		/// <summary>The configuration whose settings the client enforces.</summary>
		public string SecondConfigPath { get; }
	}
}
