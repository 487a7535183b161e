/*
 * Drives a watchdog with two rules on a started scheduler and records every state change through
 * RuleStateChangedEvent. One rule finds a copy of the sleep program and tests that it runs and
 * responds; the other rule's only test throws. The program is started, frozen and killed, and the
 * transitions of the first rule are then checked in full. The scheduler is stopped in finally
 * whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dralevio.Common;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Client.Watchdog.Actions;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Apps
{
	public class WatchdogTests
	{
		/// <summary>
		/// Its Execute throws, and the test expects the watchdog to report the rule as Unknown.
		/// </summary>
		private sealed class k_FailingTest : k_ActionBase
		{
			public override bool Execute() => throw new IOException("no access");
		}

		[Fact]
		public void ARuleIsStableWhileItsProgramRunsAndRespondsUnstableElseAndUnknownWhenItsCheckFails()
		{
			// A uniquely named copy of /bin/sleep lets the preparation action find this one
			// process by its executable path.
			string s_Program = Path.Combine(Path.GetTempPath(), "watched-" + Guid.NewGuid().ToString("N"));
			File.Copy("/bin/sleep", s_Program);
			Process.Start("chmod", "+x " + s_Program).WaitForExit();
			var k_Scheduler = new k_Scheduler();
			k_Scheduler.Start();
			var k_Watchdog = new k_Watchdog(k_Scheduler);
			var k_Changes = new List<(string, e_RuleState, e_RuleState)>();
			// Changes are added and read under the same lock, because the test thread polls the
			// list while the handler adds to it.
			k_Watchdog.RuleStateChangedEvent += (r, o, n) => { lock (k_Changes) k_Changes.Add((r.Name, o, n)); };
			bool Seen(string as_Rule, e_RuleState ae_Old, e_RuleState ae_New) { lock (k_Changes) return k_Changes.Contains((as_Rule, ae_Old, ae_New)); }

			var k_Rule = new k_Rule { Name = "watched", Interval = TimeSpan.FromMilliseconds(200) };
			k_Rule.AddPreparationAction(FindProcessAction.CreateForProcessExecutable(new ClientHost.ProcessHelper(), s_Program));
			k_Rule.AddTestAction(new k_ProcessRunningTest());
			k_Rule.AddTestAction(new k_ProcessRespondingTest());
			var k_Failing = new k_Rule { Name = "failing", Interval = TimeSpan.FromMilliseconds(200) };
			k_Failing.AddTestAction(new k_FailingTest());
			k_Watchdog.AddRule(k_Rule);
			k_Watchdog.AddRule(k_Failing);
			try
			{
				// Before the program runs, the first checks take watched from None to Unstable and
				// failing from None to Unknown.
				WaitFor(() => Seen("watched", e_RuleState.None, e_RuleState.Unstable) && Seen("failing", e_RuleState.None, e_RuleState.Unknown), "the first checks");
				using (Process k_Process = Process.Start(new ProcessStartInfo(s_Program, "600") { UseShellExecute = false }))
				{
					WaitFor(() => Seen("watched", e_RuleState.Unstable, e_RuleState.Stable), "the program running");
					// SIGSTOP suspends the process without ending it, so it still exists but stops
					// responding, and the rule falls back from Stable to Unstable.
					Process.Start("kill", "-STOP " + k_Process.Id).WaitForExit();
					WaitFor(() => Seen("watched", e_RuleState.Stable, e_RuleState.Unstable), "the stopped program not responding");
					k_Process.Kill();
				}
				Assert.True(k_Watchdog.RemoveRule(k_Rule, true));
				Assert.Equal(new IRule[] { k_Failing }, k_Watchdog.Rules);
				// Removing a rule that is already gone returns false.
				Assert.False(k_Watchdog.RemoveRule(k_Rule, true));
				// The history of watched must be exactly these three transitions, with no extra
				// changes in between.
				lock (k_Changes)
					Assert.Equal(new[] { (e_RuleState.None, e_RuleState.Unstable), (e_RuleState.Unstable, e_RuleState.Stable), (e_RuleState.Stable, e_RuleState.Unstable) },
						k_Changes.FindAll(c => c.Item1 == "watched").ConvertAll(c => (c.Item2, c.Item3)));
			}
			finally
			{
				k_Scheduler.Stop();
			}
		}
	}
}
