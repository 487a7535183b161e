using System.Linq;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>Test: a process of the rule runs.</summary>
	public sealed class k_ProcessRunningTest : k_ActionBase
	{
		public override bool Execute()
		{
			return Rule.Processes.Any(p => !p.HasExited);
		}
	}
}
