/*
 * Tests the performance repository and monitor against TestCounters instead of real counters. That
 * helper only knows category Test, expands every definition to instances "a" and "b", and reports
 * each counter's number as its value. The repository tests check that definitions and samples
 * survive reopening the file and that a removed counter takes its samples with it. The monitor
 * tests check that a counter is sampled at its interval and that sampling stops after Dispose or
 * RemoveCounter. Sample counts are read straight from the perfdata_t table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.PerformanceSystem;
using SiteKiosk.Remote.Client;
using Xunit;

namespace Tests.Stores
{
	public class PerformanceTests
	{
		/// <summary>Counters of category Test whose value is their number; instance "*" stands for "a" and "b".</summary>
		private sealed class TestCounters : IPerformanceCounterHelper
		{
			/// <summary>
			/// Any category other than Test is refused with ArgumentException.
			/// </summary>
			public k_CounterBase CreateCounter(long id, ICounterDefinition definition) => definition.CategoryName == "Test" ? new Counter(id, definition) : throw new ArgumentException("unknown");
			/// <summary>
			/// The definition's own instance name is ignored: every expansion clones it into
			/// exactly "a" and "b".
			/// </summary>
			public ICounterDefinition[] ExpandCounterDefinition(ICounterDefinition definition) => new[] { "a", "b" }.Select(i => (ICounterDefinition)k_CounterDefinition.CloneInstance(definition, i)).ToArray();
			public void CloseSharedResources() { }

			private sealed class Counter : k_CounterBase
			{
				public Counter(long id, ICounterDefinition definition) : base(id, definition) { }
				public override bool IsInitialized => true;
				public override void Initialize() { }
				/// <summary>
				/// The value is the counter's own number, so a stored sample shows which counter
				/// wrote it.
				/// </summary>
				public override float NextValue() => Idx;
			}
		}

		/// <summary>
		/// Init runs before the repository is returned. The first test opens the same file twice to
		/// see what was persisted.
		/// </summary>
		private static PerformanceRepository Open(string as_File)
		{
			var k_Repository = new PerformanceRepository(new DbFactoryCreator(), new TestCounters(), as_File, LoggerFactory.Default);
			k_Repository.Init();
			return k_Repository;
		}

		private static readonly TimeSpan Second = TimeSpan.FromSeconds(1);

		[Fact]
		public void CountersAreKeptInTheDatabaseWithTheirSamplesAndLeaveWithThem()
		{
			string s_File = BlackboardTests.NewFile("performance");
			using (PerformanceRepository k_Repository = Open(s_File))
			{
				k_Repository.AddCounter(new k_CounterDefinition("Test", "Value", k_CounterDefinition.Any, Second));
				// Instance "a" already exists through the expansion above, so adding it again
				// throws. A zero interval is refused on the next line.
				Assert.Throws<ArgumentException>(() => k_Repository.AddCounter(new k_CounterDefinition("Test", "Value", "a", Second)));
				Assert.Throws<ArgumentException>(() => k_Repository.AddCounter(new k_CounterDefinition("Test", "Value", "c", TimeSpan.Zero)));
				// Each counter gets one sample of its number plus 0.5.
				foreach (k_CounterBase k_Counter in ((IPerformanceRepository)k_Repository).Counters)
					k_Repository.AddSample(k_Counter, DateTime.UtcNow, k_Counter.Idx + 0.5f);
			}
			using (PerformanceRepository k_Repository = Open(s_File))
			{
				Assert.Equal(new[] { "a", "b" }, k_Repository.CounterDefinitions.Select(d => d.InstanceName));
				ICounterData k_Data = ((IPerformanceRepository)k_Repository).GetCounterData(new k_CounterDefinition("Test", "Value", "b")).Single();
				// Counter "b" has number 2, so its one sample is 2 + 0.5 = 2.5.
				Assert.Equal(2.5f, k_Data.Data.Single().Value);

				Assert.True(k_Repository.RemoveCounter(new k_CounterDefinition("Test", "Value", "a")));
				// Removing "a" deletes its sample too, leaving only b's row.
				Assert.Equal(1, ClientStoresTests.Query(s_File, "SELECT COUNT(*) FROM perfdata_t"));
				// The test expects a bound of now to keep b's sample and a bound an hour back to
				// delete it.
				k_Repository.ClearCounterData(DateTime.UtcNow);
				Assert.Equal(1, ClientStoresTests.Query(s_File, "SELECT COUNT(*) FROM perfdata_t"));
				k_Repository.ClearCounterData(DateTime.UtcNow.AddHours(-1));
				Assert.Equal(0, ClientStoresTests.Query(s_File, "SELECT COUNT(*) FROM perfdata_t"));
				// Assigning CounterDefinitions replaces the whole set, so "a" and "b" are gone
				// afterwards.
				k_Repository.CounterDefinitions = new ICounterDefinition[] { new k_CounterDefinition("Test", "Other", "c", Second) };
				Assert.Equal(new[] { "Other c" }, k_Repository.CounterDefinitions.Select(d => d.CounterName + " " + d.InstanceName));
			}
		}

		[Fact]
		public void TheMonitorSamplesEachCounterAtItsIntervalUntilDisposed()
		{
			// One scheduler drives both monitors below and is stopped only after the repository is
			// closed.
			var k_Scheduler = new k_Scheduler();
			k_Scheduler.Start();
			string s_File = BlackboardTests.NewFile("performance");
			using (PerformanceRepository k_Repository = Open(s_File))
			{
				var k_Monitor = new k_PerformanceMonitor(k_Repository, LoggerFactory.Default, k_Scheduler);
				var k_Seen = new List<float>();
				k_Monitor.SampleAdded += (d, s) => { lock (k_Seen) k_Seen.Add(s.Value); };
				k_Monitor.Counters = new ICounterDefinition[] { new k_CounterDefinition("Test", "Value", "x", TimeSpan.FromMilliseconds(100)) };
				// Waits at most 100 × 50 ms = 5 s for three samples at the 100 ms interval.
				for (int i = 0; i < 100 && k_Seen.Count < 3; i++)
					Thread.Sleep(50);
				k_Monitor.Dispose();
				// After Dispose, the 150 ms sleep lets a sample already in flight land. The count
				// must then hold still for the next 300 ms.
				Thread.Sleep(150);
				int i_Samples = k_Seen.Count;
				Thread.Sleep(300);
				Assert.True(i_Samples >= 3);
				Assert.Equal(i_Samples, k_Seen.Count);
				// Every sample the event reported was also written to the database.
				Assert.Equal(i_Samples, ClientStoresTests.Query(s_File, "SELECT COUNT(*) FROM perfdata_t"));

				// Removed, added again (under the same number) and removed again, a counter is sampled no more.
				k_Monitor = new k_PerformanceMonitor(k_Repository, LoggerFactory.Default, k_Scheduler);
				k_Monitor.SampleAdded += (d, s) => { lock (k_Seen) k_Seen.Add(s.Value); };
				var k_Counter = new k_CounterDefinition("Test", "Value", "y", TimeSpan.FromMilliseconds(100));
				// Each pass adds the counter by assigning Counters and removes it at once.
				// RemoveCounter must report true both times.
				for (int i = 0; i < 2; i++)
				{
					k_Monitor.Counters = new ICounterDefinition[] { k_Counter };
					Assert.True(k_Monitor.RemoveCounter(k_Counter));
				}
				Thread.Sleep(150);
				i_Samples = k_Seen.Count;
				Thread.Sleep(300);
				Assert.Equal(i_Samples, k_Seen.Count);
				k_Monitor.Dispose();
			}
			k_Scheduler.Stop();
		}
	}
}
