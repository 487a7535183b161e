/*
 * Each check disposes the Process objects found last time and stores in the rule those that the
 * process helper now finds for the executable, so the tests after it see current processes.
 */
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>Preparation: finds the processes that run the executable and hands them to the rule.</summary>
	public sealed class FindProcessAction : k_ActionBase
	{
		private readonly IProcessHelper mk_ProcessHelper;
		private readonly string ms_Executable;

		private FindProcessAction(IProcessHelper ak_ProcessHelper, string as_Executable)
		{
			mk_ProcessHelper = ak_ProcessHelper;
			ms_Executable = as_Executable;
		}

		public static FindProcessAction CreateForProcessExecutable(IProcessHelper ak_ProcessHelper, string as_Executable)
		{
			return new FindProcessAction(ak_ProcessHelper, as_Executable);
		}

		public override bool Execute()
		{
			// With k_Rule, the first check finds an empty array, so nothing is disposed.
			foreach (var lk_Process in Rule.Processes)
				lk_Process.Dispose();
			Rule.Processes = mk_ProcessHelper.GetProcessesByExecutable(ms_Executable);
			return true;
		}
	}
}
