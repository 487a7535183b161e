using System;
using System.Threading;
using Microsoft;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// Switches the maintenance screen for jobs: Activate and Deactivate switch it for good (the
	/// MaintenanceScreen job); a sequence of jobs that require it switches it on while it runs
	/// and off when none is left, after a delay for the next job of the sequence unless told to
	/// ignore it. A screen that was on before the sequence stays on.
	/// </summary>
	public sealed class MaintenanceScreenJobController : IMaintenanceScreenJobController, IDisposable
	{
		private static readonly TimeSpan ms_StopDelay = TimeSpan.FromSeconds(30);
		private readonly IMaintenanceScreenManager mk_Manager;
		private readonly ILogger mk_Logger;
		private readonly Timer mk_StopTimer;
		private bool mb_OnForSequence;

		public MaintenanceScreenJobController(IMaintenanceScreenManager ak_Manager, ILogger ak_Logger)
		{
			mk_Manager = Requires.NotNull(ak_Manager, nameof(ak_Manager));
			mk_Logger = Requires.NotNull(ak_Logger, nameof(ak_Logger));
			mk_StopTimer = new Timer(_ => EndSequence());
		}

		public void Activate()
		{
			lock (mk_StopTimer)
				mb_OnForSequence = false;
			mk_Manager.Activate();
		}

		public void Deactivate()
		{
			lock (mk_StopTimer)
				mb_OnForSequence = false;
			mk_Manager.Deactivate();
		}

		public void JobSequenceDetected()
		{
			lock (mk_StopTimer)
			{
				mk_StopTimer.Change(Timeout.Infinite, Timeout.Infinite);
				if (mb_OnForSequence || mk_Manager.IsOn)
					return;
				mb_OnForSequence = true;
			}
			mk_Logger.Info("Maintenance screen on for a job sequence.");
			mk_Manager.Activate();
		}

		public void JobSequenceFailed()
		{
			mk_Logger.Warn("A job of the sequence that required the maintenance screen failed.");
			EndSequence();
		}

		public void UpdateStopConditionsOrDeactivate(bool runningJobSequenceFound, bool ignoreTimeDelaying)
		{
			if (runningJobSequenceFound)
				return;
			if (ignoreTimeDelaying)
				EndSequence();
			else
				mk_StopTimer.Change(ms_StopDelay, Timeout.InfiniteTimeSpan);
		}

		private void EndSequence()
		{
			lock (mk_StopTimer)
			{
				if (!mb_OnForSequence)
					return;
				mb_OnForSequence = false;
			}
			mk_Logger.Info("Maintenance screen off after the job sequence.");
			mk_Manager.Deactivate();
		}

		public void Dispose()
		{
			mk_StopTimer.Dispose();
		}
	}
}
