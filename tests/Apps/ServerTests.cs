/*
 * Runs a registered client against a server and follows one program named "served" and one job.
 * After the program's session events reach the server, the server sends an
 * EnforceSiteKioskSettings job. The test answers it from the client's job pool as the kiosk would,
 * and then runs it with a JobControl job. The result the server logs must carry the kiosk's error
 * message, and the job must be gone from the pool.
 */
using System.Collections.Generic;
using System.Linq;
using Dralevio.Longinus.Common.JobSystem;
using Tests.Plugin;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Apps
{
	/// <summary>The launcher's client registered with the server stand-in on a free port, in this process.</summary>
	public sealed class ServerTests
	{
		[Fact]
		public void TheTrackersEventsReachTheServerAndTheKiosksAnswerToEnforceSiteKioskSettingsIsTheJobsResult()
		{
			using (var k_Registered = new RegisteredClient(c => MonitoredApps(Application(c.Program("served"))), null))
			{
				// Two SessionEvent lines are expected for the program; the assertion below
				// requires the second to be AppStarted.
				WaitFor(() => k_Registered.Lines("SessionEvent", "\"source\":\"served\"").Length == 2, "the program's first check and start at the server", 40);
				Assert.Contains("\"event\":\"" + Dralevio.Longinus.Common.e_SystemActivityEvent.AppStarted + "\"", k_Registered.Lines("SessionEvent", "\"source\":\"served\"")[1]);

				string s_Idx = k_Registered.Server.SendJob("EnforceSiteKioskSettings", new Dictionary<string, string> { { "Method", "Test" }, { "JobType", "client" } });
				IJobPool k_Pool = k_Registered.Client.Find<IJobPool>();
				WaitFor(() => k_Pool.GetJobs("test").Any(j => j.Id == s_Idx), "the kiosk's job in the job pool");
				// As the kiosk answers: it takes the job and sets its response.
				k_Pool.MarkAsReceived(new[] { s_Idx });
				k_Pool.SetResponse(new k_Response { Id = s_Idx, Error = new k_ResponseError { Code = 5, Message = "kiosk busy" } });
				k_Registered.Server.SendJob("JobControl", new Dictionary<string, string> { { "job-idx", s_Idx }, { "command", "Run" } });
				WaitFor(() => k_Registered.Lines("JobResult (to console): {\"jobIdx\":\"" + s_Idx + "\"", "\"state\":\"Finished\"").Any(l => l.Contains("kiosk busy")), "the job's result");
				// Once the result has gone out, the pool no longer holds the job.
				Assert.Null(k_Pool.GetJobInfo(s_Idx));
			}
		}
	}
}
