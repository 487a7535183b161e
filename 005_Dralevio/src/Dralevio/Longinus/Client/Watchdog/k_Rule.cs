/*
 * Runs one check of a watchdog rule: the preparation actions in order, their results ignored, then
 * the tests, which set State. Only an Unstable result runs the failure actions; an exception
 * before that sets State to Unknown and skips them. Each list takes its actions through Add, which
 * ties them to this rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dralevio.Longinus.Client.Watchdog.Actions;
using NLog;

namespace Dralevio.Longinus.Client.Watchdog
{
	public class k_Rule : IRule
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private readonly List<k_ActionBase> mk_PreparationActions = new List<k_ActionBase>();
		private readonly List<k_ActionBase> mk_TestActions = new List<k_ActionBase>();
		private readonly List<k_ActionBase> mk_FailureActions = new List<k_ActionBase>();

		public string Name { get; set; }
		public string ApplicationName { get; set; }
		public bool SendSessionCommands { get; set; }
		public TimeSpan Interval { get; set; }
		public e_RuleState State { get; private set; }
		public Process[] Processes { get; set; } = new Process[0];

		public void AddPreparationAction(k_ActionBase ak_Action) => Add(mk_PreparationActions, ak_Action);
		public void AddTestAction(k_ActionBase ak_Action) => Add(mk_TestActions, ak_Action);
		public void AddFailureAction(k_ActionBase ak_Action) => Add(mk_FailureActions, ak_Action);

		public void Execute()
		{
			try
			{
				foreach (k_ActionBase lk_Action in mk_PreparationActions)
					lk_Action.Execute();
				// All stops at the first test that returns false, so later tests do not run; with
				// no tests the rule is Stable.
				State = mk_TestActions.All(a => a.Execute()) ? e_RuleState.Stable : e_RuleState.Unstable;
			}
			catch (Exception x)
			{
				Log.Warn(x, "Rule {0}: the check failed: {1}", Name, x.Message);
				State = e_RuleState.Unknown;
				return;
			}
			if (State != e_RuleState.Unstable)
				return;
			// Each failure action has its own try, so one that throws does not stop the rest.
			foreach (k_ActionBase lk_Action in mk_FailureActions)
			{
				try
				{
					lk_Action.Execute();
				}
				catch (Exception x)
				{
					Log.Warn(x, "Rule {0}: failure action {1} failed: {2}", Name, lk_Action.GetType().Name, x.Message);
				}
			}
		}

		private void Add(List<k_ActionBase> ak_List, k_ActionBase ak_Action)
		{
			ak_Action.Rule = this;
			ak_List.Add(ak_Action);
		}
	}
}
