using System;
using System.Collections.Generic;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	/// <summary>
	/// Failure action: counts the failures of the rule; once there are MinFailuresInTime of them
	/// within the check time, it tells OnReset and resets the console session (logs its user off).
	/// </summary>
	public sealed class k_ResetAction : k_ActionBase
	{
		private readonly IOsHelper mk_OsHelper;
		private readonly Queue<DateTime> mk_Failures = new Queue<DateTime>();
		private int mi_MinFailuresInTime;
		private TimeSpan mr_CheckTime;

		public k_ResetAction(IOsHelper ak_OsHelper)
		{
			mk_OsHelper = ak_OsHelper;
		}

		public event Action<k_ActionBase> OnReset;

		public void Initialize(IDictionary<string, string> ak_Arguments, int ai_MinFailuresInTime, TimeSpan ar_CheckTime)
		{
			Initialize(ak_Arguments);
			mi_MinFailuresInTime = ai_MinFailuresInTime;
			mr_CheckTime = ar_CheckTime;
		}

		public override bool Execute()
		{
			DateTime lr_Now = DateTime.UtcNow;
			mk_Failures.Enqueue(lr_Now);
			while (mk_Failures.Peek() < lr_Now - mr_CheckTime)
				mk_Failures.Dequeue();
			if (mk_Failures.Count < mi_MinFailuresInTime)
				return false;
			mk_Failures.Clear();
			OnReset?.Invoke(this);
			mk_OsHelper.LogoffUser();
			return true;
		}
	}
}
