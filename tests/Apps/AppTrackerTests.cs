using System.Diagnostics;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Apps
{
	[Collection("Apps")]
	public class AppTrackerTests
	{
		private static bool IsRunningOnBlackboard(AppsClient ak_Client, string as_App) =>
			ak_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<Local.Application.RunningApps>.FP + as_App, out bool b_Running) && b_Running;

		private static int Count(AppsClient ak_Client, string as_App, e_SystemActivityEvent ae_Event) =>
			ak_Client.SessionEvents().Count(e => e.Source == as_App && e.ActivityEvent == ae_Event);

		[Fact]
		public void TheWatchdogStartsAMonitoredProgramAndTheTrackerSeesItCrashAndRunAgain()
		{
			string s_Program = null;
			using (var k_Client = new AppsClient(c => MonitoredApps(Application(s_Program = c.Program("tracked")))))
			{
				WaitFor(() => IsRunningOnBlackboard(k_Client, "tracked"), "the program started and seen running");
				Process k_First = k_Client.Processes(s_Program).Single();
				Assert.Equal(1, Count(k_Client, "tracked", e_SystemActivityEvent.AppStarted));
				Assert.Contains(k_Client.Messages(), m => m.Text == "SessionManagment: Application tracked was started." && m.Level == e_LogLevel.Information);

				k_First.Kill();
				WaitFor(() => Count(k_Client, "tracked", e_SystemActivityEvent.AppCrashed) == 1, "the crash seen");
				Assert.Contains(k_Client.Messages(), m => m.Text == "SessionManagment: Application tracked has crashed.");
				WaitFor(() => Count(k_Client, "tracked", e_SystemActivityEvent.AppStarted) == 2 && IsRunningOnBlackboard(k_Client, "tracked"), "the program started again");
				Assert.NotEqual(k_First.Id, k_Client.Processes(s_Program).Single().Id);
			}
		}
	}
}
