/*
 * Runs each added rule as a periodic scheduler event, first due one Interval after adding, and
 * raises the state-changed event when a check changes the rule's State. The lock on mk_Rules
 * guards the map of rules to events, and each check holds the rule's own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Common;
using Microsoft;

namespace Dralevio.Longinus.Client.Watchdog
{
	/// <summary>The watchdog: checks each rule on the scheduler, every Interval of the rule.</summary>
	public sealed class k_Watchdog : IWatchdog
	{
		private readonly IScheduler mk_Scheduler;
		private readonly Dictionary<IRule, ISchedulerEvent> mk_Rules = new Dictionary<IRule, ISchedulerEvent>();

		public k_Watchdog(IScheduler ak_Scheduler)
		{
			Requires.NotNull(ak_Scheduler, nameof(ak_Scheduler));
			mk_Scheduler = ak_Scheduler;
		}

		public event RuleStateChangedEventHandler RuleStateChangedEvent;

		public IEnumerable<IRule> Rules
		{
			get { lock (mk_Rules) return mk_Rules.Keys.ToArray(); }
		}

		public void AddRule(IRule ak_Rule)
		{
			Requires.NotNull(ak_Rule, nameof(ak_Rule));
			lock (mk_Rules)
			{
				// A rule added twice keeps its one event.
				if (!mk_Rules.ContainsKey(ak_Rule))
					mk_Rules.Add(ak_Rule, mk_Scheduler.AddPeriodicEvent(Check, ak_Rule, DateTime.UtcNow + ak_Rule.Interval, ak_Rule.Interval));
			}
		}

		public bool RemoveRule(IRule ak_Rule, bool ab_WaitForCheck)
		{
			lock (mk_Rules)
			{
				if (!mk_Rules.TryGetValue(ak_Rule, out ISchedulerEvent lk_Event))
					return false;
				mk_Rules.Remove(ak_Rule);
				mk_Scheduler.RemoveEvent(lk_Event);
			}
			if (ab_WaitForCheck)
				lock (ak_Rule) { }
			return true;
		}

		private void Check(object ak_Rule)
		{
			var lk_Rule = (IRule)ak_Rule;
			lock (lk_Rule)
			{
				lock (mk_Rules)
				{
					// A check that fires after removal does nothing.
					if (!mk_Rules.ContainsKey(lk_Rule))
						return;
				}
				e_RuleState le_Old = lk_Rule.State;
				lk_Rule.Execute();
				if (lk_Rule.State != le_Old)
					RuleStateChangedEvent?.Invoke(lk_Rule, le_Old, lk_Rule.State);
			}
		}
	}
}
