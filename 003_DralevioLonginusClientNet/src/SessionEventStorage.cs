/*
 * Keeps the session-event queue inherited from ClientStorageBase in the blackboard. The
 * constructor loads the stored events into the queue, and each OnChanged call writes the whole
 * queue back as an array.
 */
using System;
using System.Collections.Generic;
using Microsoft;
using NLog;

using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common;

using k_Blackboard	= Dralevio.Collections.SpecializedT.IBlackboard;

namespace Dralevio.Longinus.Client.Net
{
	public class SessionEventStorage : ClientStorageBase<k_SessionEventInfo>
	{
		public SessionEventStorage(k_Blackboard blackboard, int maxCapacity) : base(maxCapacity)
		{
			Requires.NotNull(blackboard, "blackboard");

			this.blackboard = blackboard;

			LoadSessionEvents();
		}

		private void LoadSessionEvents()
		{
			try
			{
				var eventsInfo = blackboard.GetN(null);
				if (eventsInfo != null )
				{
					// If the stored value is not a sequence of k_SessionEventInfo, units is null
					// and the loop throws; the catch below logs this and the storage starts
					// without those events.
					var units = eventsInfo.Value.Value as IEnumerable<k_SessionEventInfo>;
					foreach (var unit in units)
					{
						list.Enqueue(unit);
					}
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, "Exception load session events: {0}", e.Message);
			}
		}

		public override void OnChanged()
		{
			// Saving runs under the queue's lock; a failed save is logged, not rethrown.
			lock (list)
				SaveSessionEvents();
		}

		private void SaveSessionEvents()
		{
			try
			{
				blackboard.SetValue(null, list.ToArray());
			}
			catch (Exception e)
			{
				Log.Warn(e, "Exception save session events: {0}", e.Message);
			}
		}

		private static NLog.ILogger Log = LogManager.GetCurrentClassLogger();

		private k_Blackboard blackboard; 
	}
}
