using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dralevio.Longinus.Common.JobSystem;
using ServerStandIn;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Apps
{
	/// <summary>The launcher's client registered with the server stand-in on a free port, in this process.</summary>
	public sealed class ServerTests : IDisposable
	{
		private readonly StringWriter mk_Output = new StringWriter();
		private readonly StandInServer mk_Server;

		public ServerTests()
		{
			mk_Server = new StandInServer(0, mk_Output, Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N") + ".json"));
			mk_Server.Start();
		}

		public void Dispose() => mk_Server.Dispose();

		private string[] Lines(string as_Holds, string as_AlsoHolds = "")
		{
			lock (mk_Output)
				return mk_Output.ToString().Split('\n').Where(l => l.Contains(as_Holds) && l.Contains(as_AlsoHolds)).ToArray();
		}

		[Fact]
		public void TheTrackersEventsReachTheServerAndTheKiosksAnswerToEnforceSiteKioskSettingsIsTheJobsResult()
		{
			using (var k_Client = new AppsClient(c => MonitoredApps(Application(c.Program("served"))), l => KioskTests.InstallKiosk(l)))
			{
				File.WriteAllText(Path.Combine(k_Client.Data, "Registration", "login.json"), "{\"serverName\":\"127.0.0.1\",\"port\":" + mk_Server.Port + "}");
				WaitFor(() => Lines("SessionEvent", "\"source\":\"served\"").Length == 2, "the program's first check and start at the server", 40);
				Assert.Contains("\"event\":\"" + Dralevio.Longinus.Common.e_SystemActivityEvent.AppStarted + "\"", Lines("SessionEvent", "\"source\":\"served\"")[1]);

				string s_Idx = mk_Server.SendJob("EnforceSiteKioskSettings", new Dictionary<string, string> { { "Method", "Test" }, { "JobType", "client" } });
				IJobPool k_Pool = k_Client.Find<IJobPool>();
				WaitFor(() => k_Pool.GetJobs("test").Any(j => j.Id == s_Idx), "the kiosk's job in the job pool");
				// As the kiosk answers: it takes the job and sets its response.
				k_Pool.MarkAsReceived(new[] { s_Idx });
				k_Pool.SetResponse(new k_Response { Id = s_Idx, Error = new k_ResponseError { Code = 5, Message = "kiosk busy" } });
				mk_Server.SendJob("JobControl", new Dictionary<string, string> { { "job-idx", s_Idx }, { "command", "Run" } });
				WaitFor(() => Lines("JobResult (to console): {\"jobIdx\":\"" + s_Idx + "\"", "\"state\":\"Finished\"").Any(l => l.Contains("kiosk busy")), "the job's result");
				Assert.Null(k_Pool.GetJobInfo(s_Idx));
			}
		}
	}
}
