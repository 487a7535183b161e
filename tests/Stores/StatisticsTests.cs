/*
 * Tests the statistics manager. The first test uses a manager on its own file: samples are
 * accepted only for defined streams, a stream's value type is fixed once defined, and samples are
 * removed by time or together with their stream. The second test runs the stats-definitions client
 * job in a running client. The job replaces the client's streams with the ones listed in its XML
 * argument and aborts on an unknown value type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;
using Xunit;

namespace Tests.Stores
{
	[Collection("Stores")]
	public class StatisticsTests
	{
		/// <summary>
		/// Counts the stored samples directly in the core_data table, whatever the manager reports.
		/// </summary>
		private static long Samples(string as_File) => ClientStoresTests.Query(as_File, "SELECT COUNT(*) FROM core_data");

		[Fact]
		public void SamplesGoToDefinedStreamsOnlyAndLeaveWithTheirStreamOrTime()
		{
			string s_File = BlackboardTests.NewFile("statistics");
			var k_Statistics = new k_StatisticsManager(new DbFactoryCreator(), s_File);
			int i_Added = 0;
			k_Statistics.SampleAdded += s => i_Added++;
			// Without a definition for "App.Runs", AddData refuses the sample with
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => k_Statistics.AddData("App.Runs", new k_StatisticsSample<int>(DateTime.UtcNow, 1)));
			DateTime r_Old = DateTime.UtcNow.AddDays(-1);
			// AddDataNDefinition defines the stream from its value: an int gives Int32, as the
			// check two lines down shows.
			k_Statistics.AddDataNDefinition("App.Runs", r_Old, 1);
			k_Statistics.AddDataNDefinition("App.Runs", DateTime.UtcNow, 2);
			// Defining an existing stream again throws ArgumentException, even with another value
			// type.
			Assert.Throws<ArgumentException>(() => k_Statistics.AddDefinition(new k_StreamDefinition("App.Runs", e_StatisticsValueType.Int64)));
			// A second manager on the same file reads the Int32 definition back, so definitions
			// are kept in the file.
			Assert.Equal(e_StatisticsValueType.Int32, new k_StatisticsManager(new DbFactoryCreator(), s_File).GetDefinitions().Single().ValueType);
			Assert.Equal(2, Samples(s_File));
			Assert.Equal(2, i_Added);

			// The bound lies one hour after the day-old sample, so only that sample is cleared.
			k_Statistics.ClearData(r_Old.AddHours(1));
			Assert.Equal(1, Samples(s_File));
			// Removing the definition deletes its remaining sample as well.
			Assert.True(k_Statistics.RemoveDefiniton("App.Runs"));
			Assert.False(k_Statistics.ContainsDefinition("App.Runs"));
			Assert.Equal(0, Samples(s_File));

			// A stream whose samples cannot be read is left out of the data.
			k_Statistics.AddDataNDefinition("App.Broken", DateTime.UtcNow, 3);
			// The timestamp is overwritten with text that is not a date. GetData then returns
			// nothing for the stream rather than failing.
			ClientStoresTests.Query(s_File, "UPDATE core_data SET timestamp = 'never'");
			Assert.Empty(k_Statistics.GetData());
		}

		/// <summary>A connection that is there; the statistics job sends nothing.</summary>
		private sealed class NoConnection : IClientCommandSender
		{
			/// <summary>
			/// Every member throws, so the job passes only if it finishes without touching the
			/// connection.
			/// </summary>
			public IClientCommandFactory CommandFactory => throw new NotSupportedException();
			public IClientConnectionContext Context => throw new NotSupportedException();
			public Task SendCommandAsync(IClientCommand ak_Command, string as_SenderAddress) => throw new NotSupportedException();
		}

		[Fact]
		public async Task TheStatsDefinitionsJobMakesTheStreamsTheServerLists()
		{
			using (var k_Client = new RunningClient())
			{
				var k_Statistics = k_Client.Find<IStatisticsManager>();
				// "Dropped" is missing from the job's list, and "Retyped" is listed with another
				// type, so both changes get tested.
				k_Statistics.AddDefinition(new k_StreamDefinition("Dropped", e_StatisticsValueType.Int32));
				k_Statistics.AddDefinition(new k_StreamDefinition("Retyped", e_StatisticsValueType.Int32));
				IClientJob k_Job = k_Client.Find<IProxyClientJobCreator>().Create(k_StatsDefinitionsClientJob.c_CmdIdStatsDefinition);
				k_Job.Connection = new NoConnection();
				k_Job.Arguments = new Dictionary<string, string> { { k_StatsDefinitionsClientJob.c_ArgStatsDefinition,
					"<Streams><Stream Name='Retyped' ValueType='Double'/><Stream Name='New' ValueType='Boolean'/></Streams>" } };
				await k_Job.Command(new JobSuspender(), e_JobCommands.Run);
				// The job's error message is shown if the job does not finish.
				Assert.True(e_JobExecutionState.Finished == k_Job.State, k_Job.ErrorMessage);
				// Dropped is gone, Retyped is now Double, and New is added. The names are sorted
				// because the order of definitions is not checked.
				Assert.Equal(new[] { "New Boolean", "Retyped Double" }, k_Statistics.GetDefinitions().Select(d => d.Name + " " + d.ValueType).OrderBy(s => s));

				k_Job = k_Client.Find<IProxyClientJobCreator>().Create(k_StatsDefinitionsClientJob.c_CmdIdStatsDefinition);
				k_Job.Connection = new NoConnection();
				k_Job.Arguments = new Dictionary<string, string> { { k_StatsDefinitionsClientJob.c_ArgStatsDefinition, "<Streams><Stream Name='X' ValueType='Text'/></Streams>" } };
				await k_Job.Command(new JobSuspender(), e_JobCommands.Run);
				// "Text" is not an accepted value type, so the job aborts and names it in its
				// error.
				Assert.Equal(e_JobExecutionState.Aborted, k_Job.State);
				Assert.Contains("Text", k_Job.ErrorMessage);

				k_Job = k_Client.Find<IProxyClientJobCreator>().Create(k_StatsDefinitionsClientJob.c_CmdIdStatsDefinition);
				k_Job.Connection = new NoConnection();
				// Dropped is defined again so that the empty list below has something to remove,
				// along with the streams from the first run.
				k_Statistics.AddDefinition(new k_StreamDefinition("Dropped", e_StatisticsValueType.Int32));
				k_Job.Arguments = new Dictionary<string, string> { { k_StatsDefinitionsClientJob.c_ArgStatsDefinition, "<Streams/>" } };
				await k_Job.Command(new JobSuspender(), e_JobCommands.Run);
				Assert.True(e_JobExecutionState.Finished == k_Job.State, k_Job.ErrorMessage);
				Assert.Empty(k_Statistics.GetDefinitions());
			}
		}
	}
}
