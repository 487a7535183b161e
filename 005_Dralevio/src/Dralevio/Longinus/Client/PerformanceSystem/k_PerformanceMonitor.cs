/*
 * Samples each performance counter that the repository reports on a schedule, and passes the new
 * samples on to subscribers. When the repository adds a counter, a periodic scheduler event is
 * created for it, and the counter and its event are kept together in a list. On each tick the
 * counter is initialized if it is not yet, its next value is read, and the value is stored in the
 * repository. The repository's SampleAdded event is then forwarded through this class's own
 * SampleAdded event. Removing a counter or disposing the monitor cancels the scheduled events, and
 * all access to the list happens under a lock on it.
 */
namespace Dralevio.Longinus.Client.PerformanceSystem
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Dralevio.Common;
	using Dralevio.Framework.Diagnostic;

	public class k_PerformanceMonitor : IPerformanceMonitor, IDisposable
	{
		private readonly ILogger mr_Log;
		private readonly IScheduler mr_Scheduler;
		private readonly PerformanceRepository mr_Repository;
		/// <summary>
		/// Backing delegate for the SampleAdded event; it is changed only by the lock-free
		/// accessors below.
		/// </summary>
		private Action<ICounterDefinition, ICounterSample> m_SampleAdded;
		/// <summary>
		/// Set once by Dispose; ThrowIfDisposed checks it in the public members, but the event
		/// accessors do not check it.
		/// </summary>
		private bool m_IsDisposed;
		/// <summary>
		/// Holds one schedule per sampled counter; the list object also serves as the lock for
		/// every read and write of it.
		/// </summary>
		private IList<CounterSchedule> m_Counters = new List<CounterSchedule>();

		public k_PerformanceMonitor(PerformanceRepository repository, ILoggerFactory loggerFactory, IScheduler scheduler)
		{
			Microsoft.Requires.NotNull(repository, "repository");
			Microsoft.Requires.NotNull(loggerFactory, "loggerFactory");
			Microsoft.Requires.NotNull(scheduler,"scheduler");
			
			mr_Scheduler = scheduler;
			mr_Log = loggerFactory.Create(GetType());
			mr_Repository = repository;
			// These handlers are the only way counters enter or leave the schedule list, and
			// Dispose removes them again.
			mr_Repository.CounterAdded += OnCounterAdded;
			mr_Repository.CounterRemoved += OnCounterRemoved;
			mr_Repository.SampleAdded += OnSampleAdded;
		}

		private void OnSampleAdded(ICounterDefinition counterDefinition, ICounterSample counterSample)
		{
			m_SampleAdded?.Invoke(counterDefinition, counterSample);
		}

		private void OnCounterRemoved(k_CounterBase counter)
		{
			lock (m_Counters)
			{
				// Counters are matched by Idx rather than by reference, so a different instance
				// with the same Idx removes the existing schedule.
				var lc_Counter = m_Counters.FirstOrDefault(lr_Item => lr_Item.Counter.Idx == counter.Idx);
				if (lc_Counter != null)
				{
					// The scheduler event is cancelled before the entry is dropped, so no further
					// ticks run for the removed counter.
					mr_Scheduler.RemoveEvent(lc_Counter.ScheduledEvent);
					m_Counters.Remove(lc_Counter);
				}
			}
		}

		private void OnCounterAdded(k_CounterBase counter)
		{
			// Index 0 holds the scheduler and index 1 holds the counter; the tick body reads them
			// back by these positions.
			var lc_State = new object[] { mr_Scheduler, counter };

			var lc_Counter = new CounterSchedule
			{
				Counter = counter,
				ScheduledEvent = mr_Scheduler.AddPeriodicEvent(lo_State =>
				{
					// Runs on each scheduler tick, first at the current time and then every
					// QueryInterval of the counter's definition.
					var lc_Args = lo_State as object[];
					var lv_Counter = lc_Args[1] as k_CounterBase;

					// Initialization is done lazily on the first tick, and again on a later tick
					// if IsInitialized is still false.
					if (!lv_Counter.IsInitialized)
					{
						try
						{
							lv_Counter.Initialize();
							mr_Log.Trace("'{0}' successfully initialized.", lv_Counter.CounterDefinition);
						}
						catch (Exception e2)
						{
							mr_Log.Trace(e2, "'{0}' could not be initialized ({1}).", lv_Counter.CounterDefinition, e2.Message);
							var lv_Scheduler = lc_Args[0] as IScheduler;
							// A failed initialization unschedules this counter for good, so a
							// counter that cannot start is never retried and is not sampled.
							lock (m_Counters)
							{
								var lc_Schedule = m_Counters.FirstOrDefault(lr_Item => lr_Item.Counter.Idx == lv_Counter.Idx);
								if (lc_Schedule != null)
								{
									lv_Scheduler.RemoveEvent(lc_Schedule.ScheduledEvent);
									m_Counters.Remove(lc_Schedule);
								}
							}

							return;
						}
					}

					var lv_Value = 0f;
					try
					{
						lv_Value = lv_Counter.NextValue();
					}
					catch (Exception exc)
					{
						// A failed read only skips this tick; the schedule stays, so the read is
						// tried again on the next interval.
						mr_Log.Trace("'{0}' value could not be read ({1}).", lv_Counter.CounterDefinition, exc.Message);
						return;
					}

					try
					{
						// The sample is stamped with the UTC time of the tick; subscribers learn
						// of it through the repository's SampleAdded event, which OnSampleAdded
						// forwards.
						mr_Repository.AddSample(lv_Counter, DateTime.UtcNow, lv_Value);
					}
					catch (Exception exc)
					{
						mr_Log.Warn(exc, "k_Performance.Sample[{0}] couldnt be added ({1}).",
							lv_Counter.CounterDefinition, exc.Message);
					}
				}, lc_State, DateTime.UtcNow, counter.CounterDefinition.QueryInterval)
			};

			lock (m_Counters)
			{
				m_Counters.Add(lc_Counter);
			}
			mr_Log.Debug("Added counter '{0}' {1}", counter.CounterDefinition, counter.CounterDefinition.QueryInterval);
		}

		#region IPerformanceMonitor Members

		/// <summary>
		/// Reads and writes go directly to the repository; the schedules change only through the
		/// repository's counter events.
		/// </summary>
		public ICounterDefinition[] Counters
		{
			get
			{
				ThrowIfDisposed();
				return mr_Repository.CounterDefinitions;
			}
			set
			{
				ThrowIfDisposed();
				mr_Repository.CounterDefinitions = value;
			}
		}

		public event Action<ICounterDefinition, ICounterSample> SampleAdded
		{
			add
			{
				// Compare-and-swap loop: if another thread replaced the delegate between the read
				// and the exchange, CompareExchange returns that newer value and the combine is
				// redone on it.
				var lc_Prev = m_SampleAdded;
				Action<ICounterDefinition, ICounterSample> lc_Assumed;
				do
				{
					lc_Assumed = lc_Prev;
					var lc_NewHandler = (Action<ICounterDefinition, ICounterSample>)Delegate.Combine(lc_Assumed, value);
					lc_Prev = Interlocked.CompareExchange(ref m_SampleAdded, lc_NewHandler, lc_Assumed);
				} while (lc_Prev != lc_Assumed);
			}
			remove
			{
				var lc_Prev = m_SampleAdded;
				Action<ICounterDefinition, ICounterSample> lc_Assumed;
				do
				{
					lc_Assumed = lc_Prev;
					// Same retry loop as add, using Delegate.Remove instead of Combine.
					var lc_NewHandler = (Action<ICounterDefinition, ICounterSample>)Delegate.Remove(lc_Assumed, value);
					lc_Prev = Interlocked.CompareExchange(ref m_SampleAdded, lc_NewHandler, lc_Assumed);
				} while (lc_Prev != lc_Assumed);
			}
		}

		public void ClearCounterData(ICounterDefinition counterDefinition, DateTime ar_TimeStamp)
		{
			ThrowIfDisposed();
			((IPerformanceRepository)mr_Repository).ClearCounterData(counterDefinition, ar_TimeStamp);
		}

		public bool ContainsCounter(ICounterDefinition counterDefinition)
		{
			ThrowIfDisposed();
			return mr_Repository.ContainsCounter(counterDefinition);
		}

		public IEnumerable<ICounterData> GetCounterData()
		{
			ThrowIfDisposed();
			return ((IPerformanceRepository)mr_Repository).GetCounterData();
		}

		public bool RemoveCounter(ICounterDefinition counterDefinition)
		{
			// The argument checks run before the disposed check, so a null definition or one
			// without a category name fails the same way even after disposal.
			Microsoft.Requires.NotNull(counterDefinition, "counter");
			Microsoft.Requires.Argument(counterDefinition.CategoryName != null, "counter", "Can only remove counters with category name instance given");
			ThrowIfDisposed();
			return mr_Repository.RemoveCounter(counterDefinition);
		}
		#endregion

		private void ThrowIfDisposed()
		{
			if (m_IsDisposed)
				throw new ObjectDisposedException("Longinus.Performance.k_PerformanceMonitor");
		}
		/// <summary>
		/// Pairs a counter with its scheduler handle so the event can be cancelled when the counter
		/// goes away.
		/// </summary>
		private sealed class CounterSchedule
		{
			public ISchedulerEvent ScheduledEvent;
			public k_CounterBase Counter;
		}

		#region IDisposable Members

		public void Dispose()
		{
			mr_Log.Info("Disposing");
			// The flag makes a second Dispose do nothing, apart from the two log lines.
			if (!m_IsDisposed)
			{
				m_IsDisposed = true;
				lock (m_Counters)
				{
					foreach (var lr_Counter in m_Counters)
					{
						mr_Scheduler.RemoveEvent(lr_Counter.ScheduledEvent);
					}
					// Every scheduled event is cancelled before the list is cleared, all under the
					// same lock that the tick's removal code takes.
					m_Counters.Clear();
				}

				mr_Repository.CounterAdded -= OnCounterAdded;
				mr_Repository.CounterRemoved -= OnCounterRemoved;
				mr_Repository.SampleAdded -= OnSampleAdded;
			}
			mr_Log.Info("Dispose complete");

			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
