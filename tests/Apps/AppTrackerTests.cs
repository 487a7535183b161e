/*
 * Runs the launcher's client on a data folder of its own and checks what its application tracker
 * does with monitored programs, each a copy of sleep started with the argument 600. Each test
 * waits for the tracker's own signs: the running flag of the application on the blackboard, the
 * session events waiting to be sent, the log messages and the requests to the OS helper. The
 * client is disposed at the end of each test, which also ends the programs it watched.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.LogMessages;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Application;
using Dralevio.Longinus.Client.Monitoring;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using SiteKiosk.Remote.Client;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Apps
{
	public class AppTrackerTests
	{
		/// <summary>
		/// False both when the blackboard has no running flag for the application and when the flag
		/// is false.
		/// </summary>
		private static bool IsRunningOnBlackboard(AppsClient ak_Client, string as_App) =>
			ak_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<Local.Application.RunningApps>.FP + as_App, out bool b_Running) && b_Running;

		/// <summary>
		/// Counts only the events that have both this source and this kind. The list read holds the
		/// events not yet sent, so a count can only be trusted while nothing sends them.
		/// </summary>
		private static int Count(AppsClient ak_Client, string as_App, e_SystemActivityEvent ae_Event) =>
			ak_Client.SessionEvents().Count(e => e.Source == as_App && e.ActivityEvent == ae_Event);

		[Fact]
		public void TheWatchdogStartsAMonitoredProgramAndTheTrackerSeesItCrashAndRunAgain()
		{
			// Set inside the configuration function, which AppsClient calls in its constructor, so
			// the path is known before the body runs.
			string s_Program = null;
			using (var k_Client = new AppsClient(c => MonitoredApps(Application(s_Program = c.Program("tracked")))))
			{
				WaitFor(() => IsRunningOnBlackboard(k_Client, "tracked"), "the program started and seen running");
				// Single also checks that the watchdog started exactly one process of this
				// executable.
				Process k_First = k_Client.Processes(s_Program).Single();
				Assert.Equal(1, Count(k_Client, "tracked", e_SystemActivityEvent.AppStarted));
				Assert.Contains(k_Client.Messages(), m => m.Text == "SessionManagment: Application tracked was started." && m.Level == e_LogLevel.Information);

				// Ended from outside the tracker, so the tracker must report a crash and not a
				// close.
				k_First.Kill();
				WaitFor(() => Count(k_Client, "tracked", e_SystemActivityEvent.AppCrashed) == 1, "the crash seen");
				Assert.Contains(k_Client.Messages(), m => m.Text == "SessionManagment: Application tracked has crashed.");
				WaitFor(() => Count(k_Client, "tracked", e_SystemActivityEvent.AppStarted) == 2 && IsRunningOnBlackboard(k_Client, "tracked"), "the program started again");
				// A new process id shows a fresh start and not the old process seen again.
				Assert.NotEqual(k_First.Id, k_Client.Processes(s_Program).Single().Id);
			}
		}

		[Fact]
		public void WatchdogStatesAreAppEventsAndAUserLogonIsAnEventOfTheRunningUsageApps()
		{
			using (var k_Client = new AppsClient(c => MonitoredApps(Application(c.Program("usage"), new XElement("ScrSvrForUsage", true)))))
			{
				WaitFor(() => IsRunningOnBlackboard(k_Client, "usage"), "the program started and seen running");
				// The first check found it not running: a duplicate of a close, without a log message.
				Assert.Equal(1, Count(k_Client, "usage", e_SystemActivityEvent.AppClosed));
				Assert.DoesNotContain(k_Client.Messages(), m => m.Text.Contains("usage was closed"));

				// The counts are checked right after this call with no wait, so the events must be
				// recorded before the call returns. The user event is stored under the user's
				// name, and the application with ScrSvrForUsage gets an AppUserLogon event of its
				// own.
				k_Client.Find<ISessionInformation>().SendUserEvent("kiosk", e_SystemActivityEvent.UserLogon);
				Assert.Equal(1, Count(k_Client, "kiosk", e_SystemActivityEvent.UserLogin));
				Assert.Equal(1, Count(k_Client, "usage", e_SystemActivityEvent.AppUserLogon));
				Assert.Contains(k_Client.Messages(), m => m.Text == "SessionManagment: Application usage: AppUserLogon.");

				// This gives a second AppStarted event, yet Single below allows only one "was
				// started" message: this start is recorded without a log message of its own.
				k_Client.Find<IEventBroker>().Raise(k_EventNames.m_SessionLoggedIn, this, new EventArgs<e_SystemActivityEvent>(e_SystemActivityEvent.SessionLoggedIn));
				Assert.Equal(2, Count(k_Client, "usage", e_SystemActivityEvent.AppStarted));
				Assert.Single(k_Client.Messages(), m => m.Text.Contains("usage was started"));
			}
		}

		[Fact]
		public void AHungProgramIsClosedAndStartedAgainAndTooFrequentFailuresResetTheSession()
		{
			string s_Program = null;
			using (var k_Client = new AppsClient(c => MonitoredApps(Application(s_Program = c.Program("hung"),
				new XElement("MinFailuresInTime", 2), new XElement("RestartCheckTimeInS", 600)))))
			{
				WaitFor(() => IsRunningOnBlackboard(k_Client, "hung"), "the program started and seen running");
				// The cast gives access to the requests the helper has received; none may exist
				// before the first failure.
				var k_OsHelper = (ClientHost.OsHelper)k_Client.Find<SiteKiosk.Remote.Client.IOsHelper>();
				Assert.Empty(k_OsHelper.Requests);
				Process k_First = k_Client.Processes(s_Program).Single();

				// SIGSTOP suspends the process without ending it, so it is still there but hung.
				// The tracker has to close it itself before it starts it again.
				Process.Start("kill", "-STOP " + k_First.Id).WaitForExit();
				WaitFor(() => Count(k_Client, "hung", e_SystemActivityEvent.AppStarted) == 2, "the program started again");
				Assert.True(k_First.HasExited);
				Assert.Equal(1, Count(k_Client, "hung", e_SystemActivityEvent.AppCrashed));
				// Its second failure (the first: not running at the start) within the check time.
				Assert.Equal(new[] { "LogoffUser" }, k_OsHelper.Requests);
				// Type 1015 marks the message of the reset.
				Assert.Contains(k_Client.Messages(), m => m.Type == 1015 && m.Text == "Too frequently restarted application 'hung' was resetted.");
			}
		}

		[Fact]
		public void AnApplicationAddedTakesItsCachedFeaturesAndATrackerWithoutWatchdogTakesSessionEvents()
		{
			using (var k_Client = new AppsClient())
			{
				var k_Blackboard = k_Client.Find<IBlackboardManager>();
				// The features key of an application is looked up by its display name; a value
				// stored there beforehand must reach the configuration when it is added.
				string s_Key = CtS.SiteRemote.Config.Files.GetFeaturesKey("Viewer");
				k_Blackboard.SetValue(s_Key, ClientProductFeatures.AllowScreenshots);
				var k_Config = new k_ApplicationConfiguration { DisplayName = "Viewer" };
				k_Client.Find<IAppTracker>().Add(k_Config);
				Assert.Equal(ClientProductFeatures.AllowScreenshots, k_Config.ConfiguredFeatures);
				Assert.True(k_Blackboard.TryGetValue(s_Key, out ClientProductFeatures e_Stored));
				Assert.Equal(ClientProductFeatures.AllowScreenshots, e_Stored);

				var k_Broker = new k_EventBroker();
				// A second tracker on a broker of its own, with null as its fourth and last
				// arguments. The events below are raised at it only to show that it takes them:
				// nothing is asserted, so the test fails only if one of them throws.
				using (new k_AppTracker(k_Broker, LoggerFactory.Default, k_Blackboard, null, k_Client.Find<IScheduler>(), k_Client.Find<ILogManager>(),
					k_Client.Find<ISessionInformation>(), k_Client.Find<IProcessHelper>(), k_Client.Find<IOsHelper>(), k_Client.Find<ITerminalSessionHelper>(), null))
				{
					k_Broker.Raise(k_EventNames.m_ConsoleEstablished, this, EventArgs.Empty);
					k_Broker.Raise(k_EventNames.m_SessionLoggedIn, this, new EventArgs<e_SystemActivityEvent>(e_SystemActivityEvent.SessionLoggedOut));
				}
			}
		}
	}
}
