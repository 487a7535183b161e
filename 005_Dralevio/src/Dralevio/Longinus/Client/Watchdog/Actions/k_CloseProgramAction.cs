namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>Failure action: ends the rule's processes that still run (they do not respond), so that a new one can start.</summary>
	public sealed class k_CloseProgramAction : k_ActionBase
	{
		private const int WaitForExitMs = 5000;

		public override bool Execute()
		{
			foreach (var lk_Process in Rule.Processes)
			{
				if (lk_Process.HasExited)
					continue;
				lk_Process.Kill();
				lk_Process.WaitForExit(WaitForExitMs);
			}
			return true;
		}
	}
}
