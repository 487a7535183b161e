/*
 * Runs an external installer executable on a thread-pool thread and lets the caller track it by
 * polling rather than waiting. Install resets the tick counter and ready flag, then either marks
 * itself ready at once when the upgrade registry check already matches or queues StartExecutable.
 * StartExecutable advances Ticks every two seconds while the process runs and records an exit or
 * error code. Its finally block sets ExecutableReady, so a poller can read ExitCode once that flag
 * is true.
 */
namespace MSI
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using InstallerSettings;

	[XmlRoot(ElementName = "InstallerSettingsEXEFile")]
	public class k_InstallerSettingsEXEFile : k_InstallerSettingsFile, IProgressbarProgressor
	{
		#region fields
		//#########################################################################
		private int mi_Ticks;
		/// <summary>
		/// Holds the process exit code, the native error code if the process could not start, or
		/// the HResult of any other exception.
		/// </summary>
		private int mi_ExitCode;
		/// <summary>
		/// Written on the worker thread and read by whoever polls for completion.
		/// </summary>
		private bool mb_ExecutableReady;
		private string ms_Parameters;

		private string ms_UninstallFileName;
		private string ms_UninstallParameters;

		/// <summary>
		/// When set and matching, Install skips the executable entirely.
		/// </summary>
		private k_RegistryInformation mk_UpgradeRegistryInformation;
		#endregion

		#region properties
		//#########################################################################
		public int ExitCode
		{
			get { return mi_ExitCode; }
		}

		//#########################################################################
		public int Ticks
		{
			get { return mi_Ticks; }
		}

		//#########################################################################
		public bool ExecutableReady
		{
			get { return mb_ExecutableReady; }
		}

		//#########################################################################
		public k_RegistryInformation UpgradeRegistryInformation
		{
			get { return mk_UpgradeRegistryInformation; }
			set { mk_UpgradeRegistryInformation = value; }
		}

		//#########################################################################
		public string Parameters
		{
			get
			{
				if (ms_Parameters == null)
					return string.Empty;

				// Variables are expanded on every read, so "%ProgramFiles%\\x" resolves on the
				// running machine; a null setting reads as empty.
				return Environment.ExpandEnvironmentVariables(ms_Parameters);
			}
			set { ms_Parameters = value; }
		}

		//#########################################################################
		public string UninstallFileName
		{
			get
			{
				if (ms_UninstallFileName == null)
					return string.Empty;

				else
					return Environment.ExpandEnvironmentVariables(ms_UninstallFileName);
			}
			set { ms_UninstallFileName = value; }
		}

		//#########################################################################
		public string UninstallParameters
		{
			get
			{
				if (ms_UninstallParameters == null)
					return string.Empty;

				else
					return Environment.ExpandEnvironmentVariables(ms_UninstallParameters);
			}
			set { ms_UninstallParameters = value; }
		}
		#endregion

		#region methods
		//#########################################################################
		public override void Install(string as_CommandLine, Dictionary<string, string> ak_AdditionalCommandline, out bool ab_NeedRestart)
		{
			ab_NeedRestart = false;
			// Ticks restarts at 2 each run and gains one per two-second wait.
			mi_Ticks = 2;
			mb_ExecutableReady = false;
			if ((mk_UpgradeRegistryInformation != null) && (mk_UpgradeRegistryInformation.IsAvailable()))
			{
				mb_ExecutableReady = true;
				return;
			}
			// Returns immediately, so callers must poll ExecutableReady.
			ThreadPool.QueueUserWorkItem(StartExecutable);
		}

		//#########################################################################
		public override void Rollback(bool ab_Deinstalling)
		{
			bool lb_NeedRestart;
			// Reinstalling on deinstall starts asynchronously and does not wait; the null
			// dictionary is never read by this class.
			if (ab_Deinstalling)
				Install(string.Empty, null, out lb_NeedRestart);

			else if (UninstallFileName.Length != 0)
			{
				// The uninstaller runs only when a file name is configured, and it blocks until
				// exit; its exit code is discarded.
				using (Process loc_Process = Process.Start(new ProcessStartInfo(UninstallFileName, UninstallParameters) { WorkingDirectory = Application.StartupPath }))
					loc_Process.WaitForExit();
			}
		}

		//#########################################################################
		private void StartExecutable (object ak_StateInfo)
		{
			try
			{
				ProcessStartInfo loc_ProcessStartInfo = new ProcessStartInfo(FileName, Parameters);
				Process loc_Process = new Process();
				
				try
				{
					loc_ProcessStartInfo.CreateNoWindow = false;
					loc_ProcessStartInfo.UseShellExecute = true;

					// Relative paths in FileName and Parameters resolve against the application's
					// own folder.
					loc_ProcessStartInfo.WorkingDirectory = Application.StartupPath;
					
					loc_Process.StartInfo = loc_ProcessStartInfo;
					loc_Process.Start();
				}
				catch (Win32Exception loc_Win32Exception)
				{
					// The finally block still sets ExecutableReady after this early return.
					mi_ExitCode = loc_Win32Exception.NativeErrorCode;
					return;
				}

				while (!loc_Process.HasExited)
				{
					// A process that runs 7 seconds passes through four waits, taking Ticks from 2
					// to 6.
					loc_Process.WaitForExit(2000);
					
					++mi_Ticks;
					Application.DoEvents();
				}

				mi_ExitCode = loc_Process.ExitCode;
				loc_Process.Dispose();
			}
			catch (Exception loc_Exception)
			{ mi_ExitCode = loc_Exception.HResult; }
			finally
			{ mb_ExecutableReady = true; }
		}
		#endregion
	}
}
