// Stand-in for the host's operating-system helper (IOsHelper): it does not log the user off,
// restart or shut down this machine; it records each request (Requests) and logs it. The level of
// automatic updates is that of APT's periodic settings on this machine.
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Dralevio.Framework.Diagnostic;
using SiteKiosk.Remote.Client;

namespace ClientHost
{
	public sealed class OsHelper : IOsHelper
	{
		private static readonly ILogger Log = LoggerFactory.Default.Create(typeof(OsHelper));
		private readonly List<string> mk_Requests = new List<string>();

		/// <summary>The requests so far, in order: LogoffUser, Restart, Shutdown.</summary>
		public string[] Requests
		{
			get { lock (mk_Requests) return mk_Requests.ToArray(); }
		}

		public void LogoffUser() => Record(nameof(LogoffUser));

		public void Restart() => Record(nameof(Restart));

		public void Shutdown() => Record(nameof(Shutdown));

		/// <summary>4 when APT installs upgrades unattended, 3 when it downloads them, 2 when it only updates the package lists, else 1.</summary>
		public int GetUpdateNotificationLevel()
		{
			string ls_Settings = Run("apt-config", "shell L APT::Periodic::Update-Package-Lists D APT::Periodic::Download-Upgradeable-Packages I APT::Periodic::Unattended-Upgrade");
			bool On(string as_Name) => Regex.IsMatch(ls_Settings, "^" + as_Name + "='(?!0')[^']+'", RegexOptions.Multiline);
			return On("I") ? 4 : On("D") ? 3 : On("L") ? 2 : 1;
		}

		/// <summary>The standard output of the program, which must succeed.</summary>
		internal static string Run(string as_Program, string as_Arguments)
		{
			var lk_Start = new ProcessStartInfo(as_Program, as_Arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process lk_Process = Process.Start(lk_Start))
			{
				var lk_Error = lk_Process.StandardError.ReadToEndAsync();
				string ls_Output = lk_Process.StandardOutput.ReadToEnd();
				string ls_Error = lk_Error.Result;
				lk_Process.WaitForExit();
				if (lk_Process.ExitCode != 0)
					throw new System.InvalidOperationException(as_Program + " failed: " + ls_Error.Trim());
				return ls_Output;
			}
		}

		private void Record(string as_Request)
		{
			lock (mk_Requests)
				mk_Requests.Add(as_Request);
			Log.Warn("{0} requested; recorded only, this machine keeps running.", as_Request);
		}
	}
}
