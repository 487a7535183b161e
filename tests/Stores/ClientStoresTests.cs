/*
 * Tests that what a RunningClient stores lands in its SQLite databases and is back after a restart
 * on the same data folder. A second test checks that the blackboard drops its deleteme items and
 * the StC applied version once a registration is removed. Query reads one value straight from a
 * database file, and WaitForSamples polls the performance monitor. That second test swaps the
 * client's IClientRegistration for the Registration class below, so the test can raise
 * registration changes itself.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Data;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common.Blackboard;
using SiteKiosk.Remote.Client;
using Xunit;

namespace Tests.Stores
{
	[Collection("Stores")]
	public class ClientStoresTests
	{
		/// <summary>The first column of the first row the query gives in the database.</summary>
		public static long Query(string as_Database, string as_Sql)
		{
			// The connection string is just the file path; the first cell of the result, such as a
			// COUNT(*), is converted to a long.
			using (DbConnection k_Connection = ((IDbFactoryCreator)new DbFactoryCreator()).Create().OpenConnection("Data Source=" + as_Database))
				return Convert.ToInt64(k_Connection.ExecuteScalar(as_Sql));
		}

		/// <summary>Waits up to 5 seconds for the performance monitor to hold that many samples.</summary>
		private static void WaitForSamples(RunningClient ak_Client, long al_Count)
		{
			// 100 tries of 50 ms make up the 5 seconds. On timeout it returns without failing, so
			// callers check the count afterwards.
			for (int i = 0; i < 100 && ak_Client.Find<IPerformanceMonitor>().GetCounterData().Sum(d => d.Data.Count()) < al_Count; i++)
				Thread.Sleep(50);
		}

		[Fact]
		public void WhatTheLauncherStoresIsInItsDatabasesAndThereAfterARestart()
		{
			var k_Counter = new k_CounterDefinition("Memory", "Available MBytes", string.Empty, TimeSpan.FromMilliseconds(100));
			string s_Data, s_VncPassword;
			using (var k_Client = new RunningClient())
			{
				s_Data = k_Client.Data;
				// The VNC password the client placed on the blackboard must be the same after the
				// restart.
				Assert.True(k_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<CtS.VNC.Server.Password>.FN, out s_VncPassword));
				k_Client.Find<IMessageLog>().Notification(7, "Test", "kept message", new Dictionary<string, string> { { "a", "b" } });
				k_Client.Find<IBlackboardManager>().SetValue("Local.Test.Value", "kept");
				k_Client.Find<IStatisticsManager>().AddDataNDefinition("Test.Stream", DateTime.UtcNow, 3);
				k_Client.Find<IPerformanceMonitor>().Counters = new ICounterDefinition[] { k_Counter };
				WaitForSamples(k_Client, 2);
			}
			// After the client stops, Statistics.db holds exactly the one data point added, and
			// Performance.db holds at least the two samples waited for.
			Assert.Equal(1, Query(Path.Combine(s_Data, "Statistics.db"), "SELECT COUNT(*) FROM core_data"));
			long l_Samples = Query(Path.Combine(s_Data, "Performance.db"), "SELECT COUNT(*) FROM perfdata_t");
			Assert.True(l_Samples >= 2);

			using (var k_Client = new RunningClient(s_Data))
			{
				// The kept message is found exactly once, with its type 7 and parameter a = b.
				ILogMessage k_Message = k_Client.Find<ILogManager>().GetMessages(null, m => m.Text == "kept message", false, out _, out _).Single();
				Assert.Equal(7, k_Message.Type);
				Assert.Equal("b", k_Message.Parameters["a"]);
				Assert.True(k_Client.Find<IBlackboardManager>().TryGetValue("Local.Test.Value", out string s_Value));
				Assert.Equal("kept", s_Value);
				Assert.True(k_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<CtS.VNC.Server.Password>.FN, out s_Value));
				Assert.Equal(s_VncPassword, s_Value);
				// The counter set is restored after the restart, and sampling goes on until the
				// count passes the earlier one.
				Assert.Equal(new[] { k_Counter }, k_Client.Find<IPerformanceMonitor>().Counters);
				WaitForSamples(k_Client, l_Samples + 1);
			}
			Assert.True(Query(Path.Combine(s_Data, "Performance.db"), "SELECT COUNT(*) FROM perfdata_t") > l_Samples);
		}

		/// <summary>The client's registration, changed by the test.</summary>
		private sealed class Registration : IClientRegistration
		{
			public event RegistrationChangedDelegate RegistrationChanged;
			/// <summary>
			/// Counts the attached handlers, which the test polls to see when the client has
			/// subscribed a second one.
			/// </summary>
			public int Listeners => RegistrationChanged?.GetInvocationList().Length ?? 0;
			public void Raise(e_RegistrationChange ae_Change) => RegistrationChanged?.Invoke(this, ae_Change);
			public bool IsRegistered => false;
			public string HostOrIpAddress => "127.0.0.1";
			public int Port => 0;
			public ServerInfo GetRegistrationData() => ServerInfo.CreateUnregistered();
			public void UpdateRegistrationData(ServerInfo data, bool justRegistered) { }
			public void SetMasterPassword(string value) { }
		}

		[Fact]
		public void OnceRegisteredTheBlackboardDropsItsDeletemeItemsAndAppliedVersionWhenTheRegistrationIsRemoved()
		{
			var k_Registration = new Registration(); // takes the place of the client's own
			// The setup callback unregisters the client's own IClientRegistration and registers
			// k_Registration in its place.
			using (var k_Client = new RunningClient(null, l => { l.TryUnregister(l.Find<IClientRegistration>()); l.TryRegister<IClientRegistration>(k_Registration); }))
			{
				var k_Board = k_Client.Find<IBlackboardManager>();
				k_Board.SetValue("CtS.Jobs.deleteme", 1);
				k_Board.SetValue("Local.deleteme", 1);
				k_Board.SetValue("CtS.Jobs.kept", 1);
				using (IBlackboard k_StC = k_Board.Get(k_ClassPath<StC>.FP))
					k_StC.AppliedVersion = 5;

				// After RegistrationSucceeded, the test waits up to 5 seconds for a second
				// listener before it raises RegistrationRemoved.
				k_Registration.Raise(e_RegistrationChange.RegistrationSucceeded);
				for (int i = 0; i < 100 && k_Registration.Listeners < 2; i++)
					Thread.Sleep(50);
				k_Registration.Raise(e_RegistrationChange.RegistrationRemoved);

				// Of the test keys, only CtS.Jobs.kept remains; both keys ending in deleteme are
				// gone, whatever their prefix.
				Assert.Equal(new[] { "CtS.Jobs.kept" }, k_Board.Get(string.Empty).Select(i => i.Key).Where(k => k.EndsWith("deleteme") || k.EndsWith("kept")));
				using (IBlackboard k_StC = k_Board.Get(k_ClassPath<StC>.FP))
					Assert.Null(k_StC.AppliedVersion);
			}
		}
	}
}
