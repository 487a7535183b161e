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
	}
}
