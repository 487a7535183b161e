/*
 * A test that passes while the terminal-session helper reports a physical console, and, through
 * its & operator, a wrapper that runs another action only after that test passes; && skips the
 * action on failure.
 */
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>
	/// Test: a session is active at the machine's physical console. "test &amp; action" runs the
	/// action only when the test passes.
	/// </summary>
	public sealed class k_ConsoleSessionIsActiveAction : k_ActionBase
	{
		private readonly ITerminalSessionHelper mk_TerminalSessionHelper;

		public k_ConsoleSessionIsActiveAction(ITerminalSessionHelper ak_TerminalSessionHelper)
		{
			mk_TerminalSessionHelper = ak_TerminalSessionHelper;
		}

		public override bool Execute()
		{
			return mk_TerminalSessionHelper.IsPhysicalConsoleExist();
		}

		public static k_ActionBase operator &(k_ConsoleSessionIsActiveAction ak_Test, k_ActionBase ak_Action)
		{
			return new k_IfAction(ak_Test, ak_Action);
		}

		private sealed class k_IfAction : k_ActionBase
		{
			private readonly k_ActionBase mk_Test;
			private readonly k_ActionBase mk_Action;

			public k_IfAction(k_ActionBase ak_Test, k_ActionBase ak_Action)
			{
				mk_Test = ak_Test;
				mk_Action = ak_Action;
			}

			public override IRule Rule
			{
				get => base.Rule;
				// Setting the wrapper's rule also sets it on the test and the action, since
				// k_Rule.Add sets the rule only on the object it is given.
				set => base.Rule = mk_Test.Rule = mk_Action.Rule = value;
			}

			public override bool Execute()
			{
				return mk_Test.Execute() && mk_Action.Execute();
			}
		}
	}
}
