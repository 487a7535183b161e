/*
 * Runs callbacks at UTC times with one System.Threading.Timer per planned event. The events sit in
 * a list whose lock serialises Start, Stop, adding and removing. Start arms each event's timer and
 * Stop disposes them all, so an event added while stopped waits for Start. A firing event checks
 * that the scheduler runs and that its callback is not already running. It then removes itself if
 * it is one-time, or moves its next time on by the period, and runs the callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dralevio.Common
{
	/// <summary>An event planned on a scheduler; hand it to RemoveEvent to cancel it.</summary>
	public interface ISchedulerEvent
	{
	}

	/// <summary>A planned callback; IsRunning is true while the callback runs.</summary>
	public interface ICallbackSchedulerEvent : ISchedulerEvent
	{
		bool IsRunning { get; }
	}

	/// <summary>
	/// Calls back at a time (UTC) once, or from a time on periodically. Callbacks run only while
	/// the scheduler runs; a callback still running when its next time comes is not started twice.
	/// </summary>
	public interface IScheduler
	{
		bool IsRunning { get; }
		void Start();
		void Stop();
		ICallbackSchedulerEvent AddPeriodicEvent(Action<object> ak_Callback, object ak_State, DateTime ar_StartUtc, TimeSpan ar_Period);
		ICallbackSchedulerEvent AddOneTimeEvent(Action<object> ak_Callback, object ak_State, DateTime ar_StartUtc);
		void RemoveEvent(ISchedulerEvent ak_Event);
	}

	public sealed class k_Scheduler : IScheduler
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
		private readonly List<k_Event> mk_Events = new List<k_Event>();
		/// <summary>
		/// Volatile because timer threads read it in OnTime without taking the lock.
		/// </summary>
		private volatile bool mb_IsRunning;

		public bool IsRunning => mb_IsRunning;

		public void Start()
		{
			lock (mk_Events)
			{
				mb_IsRunning = true;
				foreach (k_Event lk_Event in mk_Events)
					lk_Event.Arm();
			}
		}

		public void Stop()
		{
			lock (mk_Events)
			{
				mb_IsRunning = false;
				foreach (k_Event lk_Event in mk_Events)
					lk_Event.Disarm();
			}
		}

		public ICallbackSchedulerEvent AddPeriodicEvent(Action<object> ak_Callback, object ak_State, DateTime ar_StartUtc, TimeSpan ar_Period)
		{
			return Add(new k_Event(this, ak_Callback, ak_State, ar_StartUtc, ar_Period));
		}

		public ICallbackSchedulerEvent AddOneTimeEvent(Action<object> ak_Callback, object ak_State, DateTime ar_StartUtc)
		{
			return Add(new k_Event(this, ak_Callback, ak_State, ar_StartUtc, Timeout.InfiniteTimeSpan));
		}

		public void RemoveEvent(ISchedulerEvent ak_Event)
		{
			// Null, or an event from another IScheduler implementation, is ignored.
			if (!(ak_Event is k_Event lk_Event))
				return;
			lock (mk_Events)
			{
				mk_Events.Remove(lk_Event);
				lk_Event.Disarm();
			}
		}

		private k_Event Add(k_Event ak_Event)
		{
			lock (mk_Events)
			{
				mk_Events.Add(ak_Event);
				if (mb_IsRunning)
					ak_Event.Arm();
			}
			return ak_Event;
		}

		private sealed class k_Event : ICallbackSchedulerEvent
		{
			private readonly k_Scheduler mk_Scheduler;
			private readonly Action<object> mk_Callback;
			private readonly object mk_State;
			private readonly TimeSpan mr_Period;
			/// <summary>
			/// After each periodic firing this is the firing time plus the period, and Arm resumes
			/// from it. For example, with a 10-minute period, fired at 12:00 and then stopped and
			/// started again at 12:05, the next call comes at 12:10.
			/// </summary>
			private DateTime mr_NextUtc;
			private Timer mk_Timer;
			/// <summary>
			/// Set to 1 with Interlocked.Exchange, so a tick during a long callback finds 1 and
			/// returns instead of running the callback twice.
			/// </summary>
			private int mi_Running;

			public k_Event(k_Scheduler ak_Scheduler, Action<object> ak_Callback, object ak_State, DateTime ar_StartUtc, TimeSpan ar_Period)
			{
				mk_Scheduler = ak_Scheduler;
				mk_Callback = ak_Callback ?? throw new ArgumentNullException(nameof(ak_Callback));
				mk_State = ak_State;
				mr_NextUtc = ar_StartUtc;
				mr_Period = ar_Period;
			}

			public bool IsRunning => mi_Running != 0;

			public void Arm()
			{
				// Disposes a timer from an earlier Arm, so one event never has two timers.
				Disarm();
				TimeSpan lr_Due = mr_NextUtc - DateTime.UtcNow;
				// A start time already past gives due time zero, so the event fires at once. A
				// one-time event's infinite period makes the timer fire only once.
				mk_Timer = new Timer(OnTime, null, lr_Due < TimeSpan.Zero ? TimeSpan.Zero : lr_Due, mr_Period);
			}

			public void Disarm()
			{
				mk_Timer?.Dispose();
				mk_Timer = null;
			}

			private void OnTime(object ak_Unused)
			{
				// A tick already queued when Stop ran still arrives here and is dropped.
				if (!mk_Scheduler.IsRunning || Interlocked.Exchange(ref mi_Running, 1) == 1)
					return;
				try
				{
					// Removing the event also disposes its timer before the callback runs.
					if (mr_Period == Timeout.InfiniteTimeSpan)
						mk_Scheduler.RemoveEvent(this);
					else
						mr_NextUtc = DateTime.UtcNow + mr_Period;
					mk_Callback(mk_State);
				}
				catch (Exception x)
				{
					// Swallowed after logging, because an unhandled exception on a timer thread
					// would end the process.
					Log.Error(x, "Scheduled callback failed: {0}", x.Message);
				}
				finally
				{
					mi_Running = 0;
				}
			}
		}
	}
}
