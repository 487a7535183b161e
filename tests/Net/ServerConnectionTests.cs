using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common.Blackboard;
using ServerStandIn;
using Tests.Stores;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Net
{
	/// <summary>The launcher's client and the server stand-in on a free port, in this process.</summary>
	[Collection("Stores")]
	public sealed class ServerConnectionTests : IDisposable
	{
		private readonly StringWriter mk_Output = new StringWriter();
		private readonly StandInServer mk_Server;

		public ServerConnectionTests()
		{
			mk_Server = new StandInServer(0, mk_Output);
			mk_Server.Start();
		}

		/// <summary>
		/// xUnit creates a new instance of the class for each test, so each test starts and
		/// disposes its own server.
		/// </summary>
		public void Dispose() => mk_Server.Dispose();

		private string Output
		{
			get
			{
				lock (mk_Output)
					return mk_Output.ToString();
			}
		}

		/// <summary>
		/// Counts the lines that contain the text, not the occurrences; two logins of the same
		/// machine give 2, which the restart tests wait for.
		/// </summary>
		private int Count(string as_Text) => Output.Split('\n').Count(l => l.Contains(as_Text));

		/// <summary>Puts the login file where the shipped loader configuration watches for it and waits for the login.</summary>
		private void Register(RunningClient ak_Client)
		{
			PutLoginFile(ak_Client);
			// The condition is == 1, so this only fits the first login this server sees.
			WaitFor(() => Count("Login: machine 1 'Kiosk 7'") == 1, "the login");
		}

		private void PutLoginFile(RunningClient ak_Client)
		{
			// The file is written under a temporary name and then moved, so login.json appears
			// only once its content is fully written.
			string s_Folder = Path.Combine(ak_Client.Data, "Registration");
			File.WriteAllText(Path.Combine(s_Folder, "login.tmp"), "{\"serverName\":\"127.0.0.1\",\"port\":" + mk_Server.Port + ",\"displayName\":\"Kiosk 7\"}");
			File.Move(Path.Combine(s_Folder, "login.tmp"), Path.Combine(s_Folder, "login.json"));
		}

		/// <summary>Sends the job and waits for the JobResult of the job with that idx that holds the text.</summary>
		private string Result(string as_Idx, string as_Holds)
		{
			string s_Line = null;
			// The wait condition keeps the first matching line in s_Line. A line matches when it
			// is a JobResult sent to the console for this jobIdx and also holds as_Holds, so
			// earlier results of the same job in other states are skipped.
			WaitFor(() => (s_Line = Output.Split('\n').FirstOrDefault(l => l.Contains("JobResult (to console): {\"jobIdx\":\"" + as_Idx + "\"") && l.Contains(as_Holds))) != null,
				"the result of job " + as_Idx + " with " + as_Holds);
			return s_Line;
		}

		[Fact]
		public void TheLoginFileRegistersTheMachineThatKeepsItsRegistrationAndConnectsAgainAfterARestart()
		{
			string s_Data;
			using (var k_Client = new RunningClient())
			{
				s_Data = k_Client.Data;
				Register(k_Client);
				Assert.Contains("<- Register: {\"displayName\":\"Kiosk 7\"", Output);
				// Registering consumes the login file.
				Assert.False(File.Exists(Path.Combine(s_Data, "Registration", "login.json")));
				// The machine id the server gave is published on the blackboard under the
				// Local.MachineInfo.Id path.
				Assert.True(k_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<Local.MachineInfo.Id>.FN, out int i_MachineId));
				Assert.Equal(1, i_MachineId);
			}
			// Disposing the client must send the server a MachineDeactivated session event, and
			// the client's config must then hold a Guid element.
			WaitFor(() => Count("SessionEvent: {") == 1 && Output.Contains("\"event\":\"MachineDeactivated\""), "the session event of the stop");
			Assert.Contains("<Guid>", File.ReadAllText(Path.Combine(s_Data, "Config", "Client.config")));

			// The second client reuses the data folder without a new login file, so it is
			// registered from what it stored, and the server counts a second login.
			using (var k_Client = new RunningClient(s_Data))
			{
				Assert.True(k_Client.Find<IClientRegistration>().IsRegistered);
				WaitFor(() => Count("Login: machine 1 'Kiosk 7'") == 2, "the second login");
			}
		}

		[Fact]
		public void AMachineRegisteredAgainTakesItsNewIdOnlyAfterItsOldRegistrationIsGone()
		{
			using (var k_Client = new RunningClient())
			{
				Register(k_Client);
				var k_Blackboard = k_Client.Find<IBlackboardManager>();
				int i_IdWhenUnregistered = 0, i_Id = 0;
				// Records the machine id that is still on the blackboard when Unregistered is
				// raised, which must be the old id 1.
				k_Client.Find<IClientRegistration>().RegistrationChanged += (ak_Sender, ae_Change) =>
				{
					if (ae_Change == e_RegistrationChange.Unregistered)
						k_Blackboard.TryGetValue(k_ClassPath<Local.MachineInfo.Id>.FN, out i_IdWhenUnregistered);
				};
				// A second login file re-registers the same running client, and the server hands
				// out id 2.
				PutLoginFile(k_Client);
				WaitFor(() => k_Blackboard.TryGetValue(k_ClassPath<Local.MachineInfo.Id>.FN, out i_Id) && i_Id == 2, "the new machine id", 40);
				Assert.Equal(1, i_IdWhenUnregistered);
			}
		}

		[Fact]
		public void AJobTheServerSendsRunsAndItsResultComesBackWhileAnUnknownJobIsRefused()
		{
			using (var k_Client = new RunningClient())
			{
				Register(k_Client);
				// SendJob returns the idx the server assigned, which is the jobIdx in the result
				// lines.
				string s_Idx = mk_Server.SendJob("JobResult", new Dictionary<string, string>());
				Result(s_Idx, "\"name\":\"JobResult\",\"state\":\"Finished\",\"result\":\"0\"");
				Assert.True(k_Client.Find<IClientJobManager>().TryGetJob(s_Idx, out IClientJob k_Job));

				// A job another peer sent: its result goes to the one that asks for it.
				k_Job.SenderAddress = "peer";
				Result(mk_Server.SendJob("JobResult", new Dictionary<string, string> { { "job-idx", s_Idx } }), "\"state\":\"Finished\"");
				Assert.Equal(2, Count("JobResult (to console): {\"jobIdx\":\"" + s_Idx + "\""));

				// A job name the client does not know is refused with the message checked below.
				string s_Unknown = mk_Server.SendJob("NoSuchJob", new Dictionary<string, string>());
				WaitFor(() => Output.Contains("job " + s_Unknown + " refused: The client has no job 'NoSuchJob'."), "the refusal");
			}
		}

		[Fact]
		public void JobControlCommandsAnotherJobAndSendsThatJobsResult()
		{
			using (var k_Client = new RunningClient())
			{
				Register(k_Client);
				// The suspended job wraps a SleepClientJob (see SuspendedJobArguments) and stays
				// present, so JobControl can act on it.
				string s_Suspended = mk_Server.SendJob("SuspendedJob", SuspendedJobArguments());
				// This JobResult job finishes, and it is later the target that JobControl must
				// reject.
				string s_Results = mk_Server.SendJob("JobResult", new Dictionary<string, string>());
				Result(s_Results, "\"state\":\"Finished\"");

				string s_Pause = mk_Server.SendJob("JobControl", new Dictionary<string, string> { { "job-idx", s_Suspended }, { "command", "Pause" } });
				// Pausing sends a Paused result for the target job, while the JobControl job
				// itself reports Aborted with result 0.
				Result(s_Suspended, "\"state\":\"Paused\"");
				Result(s_Pause, "\"name\":\"JobControl\",\"state\":\"Aborted\",\"result\":\"0\"");

				// A Pause aimed at a job that has already finished gives JR_Rejected.
				string s_Refused = mk_Server.SendJob("JobControl", new Dictionary<string, string> { { "job-idx", s_Results }, { "command", "Pause" } });
				Result(s_Refused, "\"result\":\"JR_Rejected\"");
			}
		}

		[Fact]
		public void AResumableJobIsKeptInTheJobFileAndReloadedAfterARestart()
		{
			string s_Data, s_Idx;
			using (var k_Client = new RunningClient())
			{
				s_Data = k_Client.Data;
				Register(k_Client);
				s_Idx = mk_Server.SendJob("SuspendedJob", SuspendedJobArguments());
				Result(s_Idx, "\"name\":\"SuspendedJob\"");
			}
			// After the client stops, Jobs.xml in the data folder holds the job's Idx and Name.
			Assert.Contains("<Idx>" + s_Idx + "</Idx><Name>SuspendedJob</Name>", File.ReadAllText(Path.Combine(s_Data, "Jobs.xml")));

			using (var k_Client = new RunningClient(s_Data))
			{
				WaitFor(() => Count("Login: machine 1 'Kiosk 7'") == 2, "the second login");
				Assert.True(k_Client.Find<IClientJobManager>().TryGetJob(s_Idx, out IClientJob k_Job));
				// The reloaded job keeps its sender, console, and its arguments.
				Assert.Equal("console", k_Job.SenderAddress);
				Assert.Equal("5", k_Job.Arguments["UserIdleTimeout"]);
				string s_Results = mk_Server.SendJob("JobResult", new Dictionary<string, string> { { "job-idx", s_Idx } });
				Result(s_Results, "\"state\":\"Finished\"");
				// Sent when it first ran, when it ran again after the load, and by the JobResult job.
				WaitFor(() => Count("JobResult (to console): {\"jobIdx\":\"" + s_Idx + "\"") == 3, "three results of job " + s_Idx);
			}
		}

		/// <summary>
		/// Arguments for SuspendedJob: the inner job to run, a creation time in UTC ticks, and the
		/// user-idle settings with timeout 5.
		/// </summary>
		private static Dictionary<string, string> SuspendedJobArguments() => new Dictionary<string, string>
		{
			{ "_inner_job_name", "SleepClientJob" }, { "_creation_time_utc", DateTime.UtcNow.Ticks.ToString() }, { "UserIdleRequired", "true" }, { "UserIdleTimeout", "5" }
		};
	}
}
