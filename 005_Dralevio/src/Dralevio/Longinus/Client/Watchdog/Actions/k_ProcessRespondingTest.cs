using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>
	/// Test: every running process of the rule responds. Where the system shows a process's state
	/// (/proc/ID/stat), one that is stopped or dead does not respond; elsewhere Process.Responding tells.
	/// </summary>
	public sealed class k_ProcessRespondingTest : k_ActionBase
	{
		public override bool Execute()
		{
			return Rule.Processes.Where(p => !p.HasExited).All(Responds);
		}

		private static bool Responds(Process ak_Process)
		{
			if (!Directory.Exists("/proc"))
				return ak_Process.Responding;
			try
			{
				string ls_Line = File.ReadAllText("/proc/" + ak_Process.Id + "/stat");
				return "TtZXx".IndexOf(ls_Line[ls_Line.LastIndexOf(')') + 2]) < 0;
			}
			catch (Exception x) when (x is IOException || x is UnauthorizedAccessException)
			{
				return false;
			}
		}
	}
}
