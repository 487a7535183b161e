using System;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>
	/// Failure action: starts the program in the console session. While the process it started
	/// last still runs within the startup time, it starts no other.
	/// </summary>
	public class k_StartProgramAction : k_ActionBase
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		protected readonly IProcessHelper processHelper;
		private ProcessStartInfo mk_StartInfo;
		private TimeSpan mr_StartupTime;
		private bool mb_ShowWindow, mb_TopMost, mb_WaitForInputIdle;
		private Process mk_Started;
		private DateTime mr_StartedUtc;

		public k_StartProgramAction(IProcessHelper ak_ProcessHelper)
		{
			processHelper = ak_ProcessHelper;
		}

		public void Initialize(IDictionary<string, string> ak_Arguments, string as_Executable, string as_WorkingDirectory, string as_Arguments,
			TimeSpan ar_StartupTime, bool ab_ShowWindow, bool ab_Maximized, bool ab_TopMost, bool ab_WaitForInputIdle)
		{
			Initialize(ak_Arguments);
			mk_StartInfo = new ProcessStartInfo(as_Executable, as_Arguments)
			{
				WorkingDirectory = as_WorkingDirectory,
				WindowStyle = ab_Maximized ? ProcessWindowStyle.Maximized : ProcessWindowStyle.Normal
			};
			mr_StartupTime = ar_StartupTime;
			mb_ShowWindow = ab_ShowWindow;
			mb_TopMost = ab_TopMost;
			mb_WaitForInputIdle = ab_WaitForInputIdle;
		}

		public override bool Execute()
		{
			if (mk_Started != null && !mk_Started.HasExited && DateTime.UtcNow - mr_StartedUtc < mr_StartupTime)
				return true;
			mk_Started?.Dispose();
			mk_Started = processHelper.StartVisibleInConsoleSession(mb_ShowWindow, mk_StartInfo);
			mr_StartedUtc = DateTime.UtcNow;
			Log.Info("Rule {0}: started {1} (process {2}).", Rule?.Name, mk_StartInfo.FileName, mk_Started.Id);
			if (mb_WaitForInputIdle)
				mk_Started.WaitForInputIdle((int)mr_StartupTime.TotalMilliseconds);
			if (mb_TopMost)
				MakeWindowTopMost(mk_Started, mr_StartedUtc);
			return true;
		}

		/// <summary>Puts the started program's window on top; this base has no window system to ask and only says so.</summary>
		protected virtual void MakeWindowTopMost(Process ps, DateTime started)
		{
			Log.Info("Rule {0}: no window of process {1} can be put on top here.", Rule?.Name, ps.Id);
		}
	}
}
