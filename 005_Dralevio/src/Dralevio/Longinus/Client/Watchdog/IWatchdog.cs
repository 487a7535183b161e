using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog
{
	/// <summary>Raised after a check changed a rule's state: the state before and the state now.</summary>
	public delegate void RuleStateChangedEventHandler(IRule ak_Rule, e_RuleState ae_OldState, e_RuleState ae_NewState);

	/// <summary>
	/// Checks each of its rules every Interval of the rule (the first time one Interval after it was
	/// added) and tells of every change of a rule's state.
	/// </summary>
	public interface IWatchdog
	{
		IEnumerable<IRule> Rules { get; }

		event RuleStateChangedEventHandler RuleStateChangedEvent;

		void AddRule(IRule ak_Rule);

		/// <summary>Removes the rule; with ab_WaitForCheck it also waits for a check of the rule that runs now.</summary>
		bool RemoveRule(IRule ak_Rule, bool ab_WaitForCheck);
	}
}
