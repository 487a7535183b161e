/*
 * Installs an MSI package with appended, line-flushed logging into a Logs folder under
 * ProgramFiles. The command line joins the caller's string, an optional extra entry looked up by
 * FileName, and the UI culture's LCID. Windows Installer's reboot-required code becomes a restart
 * flag, while other errors propagate.
 */
namespace MSI
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.ComponentModel;
	using System.Threading;
	using System.Xml.Serialization;

	using InstallerSettings;

	[XmlRoot(ElementName = "InstallerSettingsMSIFile")]
	public class k_InstallerSettingsMSIFile : k_InstallerSettingsFile
	{
		#region methods
		//#########################################################################
		public override void Install(string as_CommandLine, Dictionary<string, string> ak_AdditionalCommandline, out bool ab_NeedRestart)
		{
			ab_NeedRestart = false;
			Package loc_MSI = new Package(FileName);
			try
			{
				string loc_LogPath = string.Format("{0}\\DRALEVIO\\SiteCafe Installer", Environment.GetEnvironmentVariable("ProgramFiles"));
				if (!Directory.Exists(string.Format("{0}\\Logs", loc_LogPath)))
				{
					Directory.CreateDirectory(string.Format("{0}\\Logs", loc_LogPath));
				}

				string loc_FullLogFilePath = string.Empty;
				// Checked again so logging is enabled only when the folder really exists;
				// otherwise the install runs unlogged.
				if (Directory.Exists(string.Format("{0}\\Logs", loc_LogPath)))
				{
					// "C:\\pkg\\App.msi" gives "App.msi.log"; a name without a backslash is used
					// whole, since LastIndexOf returns -1.
					loc_FullLogFilePath = string.Format("{0}\\Logs\\{1}.log", loc_LogPath, FileName.Substring(FileName.LastIndexOf('\\') + 1));
					Installer.EnableLog(InstallLogMode.ActionData | InstallLogMode.ActionStart | InstallLogMode.Error | InstallLogMode.ExtraDebug | InstallLogMode.FatalExit | InstallLogMode.Info | InstallLogMode.InfoAdmin | InstallLogMode.InfoCommonData | InstallLogMode.OutOfDiskspace | InstallLogMode.Progress | InstallLogMode.Properties | InstallLogMode.User | InstallLogMode.Verbose | InstallLogMode.Warning, loc_FullLogFilePath, InstallLogAttributes.Append | InstallLogAttributes.FlushEachLine);
				}

				// With "A=1", an entry "B=2" for this file and LCID 1031, this yields "A=1,B=2
				// USERLANGUAGE=1031"; the dictionary must not be null.
				string loc_CommandLine = string.Format("{0}{1} USERLANGUAGE={2}", as_CommandLine, ak_AdditionalCommandline.ContainsKey(FileName) ? string.Format(",{0}", ak_AdditionalCommandline[FileName]) : string.Empty, Thread.CurrentThread.CurrentUICulture.LCID);
				loc_MSI.Install(loc_CommandLine);
			}
			catch (Win32Exception loc_Win32Exception)
			{
				// 3010 means success with a reboot required.
				if (loc_Win32Exception.NativeErrorCode == 3010)
					ab_NeedRestart = true;

				else
					throw loc_Win32Exception;
			}
		}

		//#########################################################################
		public override void Rollback(bool ab_Deinstalling)
		{
			bool loc_NeedRestart;
			if (ab_Deinstalling)
				Install(string.Empty, new Dictionary<string, string>(), out loc_NeedRestart);

			else
			{
				Package loc_MSI = new Package(FileName);
				// Any exception here, including 3010, reaches the caller.
				loc_MSI.Install("REMOVE=ALL");
			}
		}
		#endregion
	}
}
