using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
	#region  Delegates

	/// <summary>
	/// Raised with the state the rule had before the change and the state it has now, so handlers
	/// can react to a specific transition such as Ok to Error.
	/// </summary>
	public delegate void RuleStateChangedEventHandler(IRule ak_Rule,
															 e_RuleState ae_OldState,
															 e_RuleState ae_NewState);

	/// <summary>
	/// Carries the exception that put the rule out of use, so handlers receive the cause along with
	/// the rule.
	/// </summary>
	public delegate void RuleBrokenEventHandler(IRule ak_Rule, Exception ak_Exception);

	#endregion  Delegates

	/// <summary>
	/// Extends the service contract with in-process members; Process, Type and the events cannot
	/// cross a service boundary, so only the inherited members are remote operations.
	/// </summary>
	public interface IWatchdog : IWatchdogService
	{
		/// <summary>
		///   Gets the processes to watch
		/// </summary>
		/// <value>The processes.</value>

		Process[] Processes { get; }

		/// <summary>
		///   Gets the rules.
		/// </summary>
		/// <value>The rules.</value>

		IEnumerable<IRule> Rules { get; }

		/// <summary>
		///   Adds the pinging app.
		/// </summary>
		/// <param name="as_UniqueName">Name of the as_ unique.</param>

		void AddPingingApp(string as_UniqueName);

		/// <summary>
		///   Adds the rule.
		/// </summary>
		/// <param name="ak_Rule">The ak_ rule.</param>

		void AddRule(IRule ak_Rule);

		/// <summary>
		///   Clears the rules.
		/// </summary>
		void Clear();

		/// <summary>
		///   Contains the rule.
		/// </summary>
		/// <param name="ak_Rule">The ak_ rule.</param>

		bool ContainsRule(IRule ak_Rule);

		/// <summary>
		///   Deregisters the action.
		/// </summary>
		/// <param name="as_ActionId">The ak_ action id.</param>

		bool DeregisterAction(string as_ActionId);

		/// <summary>
		///   Gets the pinging app.
		/// </summary>
		/// <param name="as_UniqueName">Name of the as_ unique.</param>

		IPingingApp GetPingingApp(string as_UniqueName);

		/// <summary>
		///   Gets the type for action id.
		/// </summary>
		/// <param name="as_ActionId">The ak_ action id.</param>

		Type GetTypeForActionId(string as_ActionId);

		/// <summary>
		///   Registers the action.
		/// </summary>
		/// <param name="as_ActionId">The ak_ action id.</param>
		/// <param name="ak_Type">The ak_ type.</param>

		void RegisterAction(string as_ActionId,
							Type ak_Type);

		/// <summary>
		///   Removes the pinging app.
		/// </summary>
		/// <param name="as_UniqueName">Name of the as_ unique.</param>

		bool RemovePingingApp(string as_UniqueName);

		/// <summary>
		///   Removes the rule.
		/// </summary>
		/// <param name="ak_Rule">The ak_ rule.</param>

		bool RemoveRule(IRule ak_Rule);

		/// <summary>
		///   Rules the state changed.
		/// </summary>
		/// <param name="ak_Rule">The ak_ rule.</param>
		/// <param name="ae_OldState">The ae_ old state.</param>

		void RuleStateChanged(IRule ak_Rule,
							  e_RuleState ae_OldState);

		/// <summary>
		/// Raised after a rule's state changes; RuleStateChanged receives only the old state
		/// because the new one can be read from the rule itself.
		/// </summary>
		event RuleStateChangedEventHandler RuleStateChangedEvent;
	}
}
