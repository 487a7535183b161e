/*
 * Checks that session events become log messages: activating the maintenance screen records a
 * session event and its message, and idle or used application events are logged at Information
 * level.
 */
using System.Linq;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common;
using Xunit;

namespace Tests.Apps
{
	public class SessionInformationTests
	{
		[Fact]
		public void TheMaintenanceScreenIsASessionEventWithALogMessage()
		{
			using (var k_Client = new AppsClient())
			{
				k_Client.Find<IMaintenanceScreenManager>().Activate();
				Assert.Contains(k_Client.SessionEvents(), e => e.ActivityEvent == e_SystemActivityEvent.MaintenanceScreenActivated);
				Assert.Contains(k_Client.Messages(), m => m.Text == "SessionManagment: The maintenance screen was activated.");
			}
		}

		[Fact]
		public void AnIdleOrUsedApplicationIsLoggedAsAnInformation()
		{
			using (var k_Client = new AppsClient())
			{
				k_Client.Find<ISessionInformation>().SendAppEvent("kiosk", e_SystemActivityEvent.AppIdle);
				k_Client.Find<ISessionInformation>().SendAppEvent("kiosk", e_SystemActivityEvent.AppUsed);
				// The two texts differ in form: the idle one puts the name in brackets and the
				// used one does not. Each must match exactly to count toward the 2.
				ILogMessage[] k_Messages = k_Client.Messages().Where(m => m.Text == "SessionManagment: Application [kiosk] is idle." || m.Text == "SessionManagment: Application kiosk is used.").ToArray();
				Assert.Equal(2, k_Messages.Length);
				Assert.All(k_Messages, m => Assert.Equal(e_LogLevel.Information, m.Level));
			}
		}
	}
}
