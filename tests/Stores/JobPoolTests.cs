/*
 * Tests the job pool of a running client. A job added to the pool lands on the blackboard under
 * the incoming-jobs path. It is handed out by a method filter until it is expired or marked
 * received, and it is answered through the handler registered for its method. It leaves the pool
 * when its span runs out or it is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.JobSystem;
using Xunit;

namespace Tests.Stores
{
	[Collection("Stores")]
	public class JobPoolTests
	{
		/// <summary>
		/// The timeout is counted from now. The -1 used for job 3 puts it in the past.
		/// </summary>
		private static k_JobInfo Job(string as_Id, string as_Method, double ad_TimeoutSeconds = 600) =>
			new k_JobInfo { Job = new k_Job { Id = as_Id, Method = as_Method }, TimeoutDateUtc = DateTime.UtcNow.AddSeconds(ad_TimeoutSeconds) };

		[Fact]
		public void JobsOnTheBlackboardAreTakenOnceAnsweredAndGoneWhenTheirTimeIsUp()
		{
			using (var k_Client = new RunningClient())
			{
				IJobPool k_Pool = k_Client.Find<IJobPool>();
				var k_Answered = new List<string>();
				k_Pool.RegisterResponseHandler("start", (job, response) => k_Answered.Add(job.Id + " " + response.Result));
				k_Pool.AddJobInfo(Job("1", "start"), TimeSpan.FromMinutes(15));
				k_Pool.AddJobInfo(Job("2", "test"), TimeSpan.FromMinutes(15));
				// Job 3's method matches "st", but GetJobs leaves it out because its timeout has
				// already passed.
				k_Pool.AddJobInfo(Job("3", "start", -1), TimeSpan.FromMinutes(15));
				// Job 4 stays only 300 ms, so it is gone after the 400 ms sleep below.
				k_Pool.AddJobInfo(Job("4", "start"), TimeSpan.FromMilliseconds(300));
				Assert.True(k_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<Local.RemoteClient.IncomingJobs>.FP + "1", out k_JobInfo _));

				// The filter "st" yields jobs 1 and 4. Job 2, whose method is "test", is not
				// returned.
				Assert.Equal(new[] { "1", "4" }, k_Pool.GetJobs("st").Select(j => j.Id));
				k_Pool.MarkAsReceived(new[] { "1" });
				Assert.Equal(new[] { "2", "4" }, k_Pool.GetJobs(string.Empty).Select(j => j.Id));
				Assert.Null(k_Pool.GetResponse("1"));

				// Only "start" has a handler, so only job 1's response reaches k_Answered. Job 2's
				// error response is still stored and read back below.
				k_Pool.SetResponse(new k_Response { Id = "1", Result = "done" });
				k_Pool.SetResponse(new k_Response { Id = "2", Error = new k_ResponseError { Code = 5, Message = "failed" } });
				Assert.Equal(new[] { "1 done" }, k_Answered);
				Assert.Equal(5, k_Pool.GetResponse("2").Error.Code);

				Thread.Sleep(400);
				Assert.Null(k_Pool.GetJobInfo("4"));
				k_Pool.RemoveJob("1");
				Assert.Null(k_Pool.GetJobInfo("1"));
				Assert.NotNull(k_Pool.GetJobInfo("2"));
			}
		}
	}
}
