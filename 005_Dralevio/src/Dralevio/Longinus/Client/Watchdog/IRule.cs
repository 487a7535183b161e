using System;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog
{
	/// <summary>The state of a rule after its last check.</summary>
	public enum e_RuleState
	{
		/// <summary>Not checked yet.</summary>
		None,
		/// <summary>All its tests passed: the program runs.</summary>
		Stable,
		/// <summary>A test failed: the program does not run (or does not respond); the failure actions ran.</summary>
		Unstable,
		/// <summary>The check itself failed.</summary>
		Unknown,
		Running = Stable
	}

	/// <summary>
	/// A rule of the watchdog. A check runs the preparation actions (they find the processes), then
	/// the tests until one fails; the rule is Stable if all passed, else Unstable, and then it runs
	/// its failure actions.
	/// </summary>
	public interface IRule
	{
		string Name { get; set; }
		string ApplicationName { get; set; }
		bool SendSessionCommands { get; set; }
		TimeSpan Interval { get; set; }
		e_RuleState State { get; }

		/// <summary>The processes the preparation actions found for this check.</summary>
		Process[] Processes { get; set; }

		/// <summary>Runs one check.</summary>
		void Execute();
	}
}
