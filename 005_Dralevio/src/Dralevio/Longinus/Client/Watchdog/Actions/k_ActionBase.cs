using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>
	/// An action or test of a rule. Execute returns whether it passed (a test) or did its work (an
	/// action).
	/// </summary>
	public abstract class k_ActionBase
	{
		/// <summary>The rule the action belongs to; set when it is added to the rule.</summary>
		public virtual IRule Rule { get; set; }

		/// <summary>Takes the action's arguments by name; the actions here take theirs from their own Initialize.</summary>
		public virtual void Initialize(IDictionary<string, string> ak_Arguments)
		{
		}

		public abstract bool Execute();
	}
}
