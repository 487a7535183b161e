using System;

namespace Dralevio.Longinus.Common
{
	/// <summary>A session event waiting to be sent to the server: when, from what source, which event.</summary>
	[Serializable]
	public class k_SessionEventInfo
	{
		public k_SessionEventInfo(string source, e_SystemActivityEvent activityEvent)
			: this(DateTime.UtcNow, source, activityEvent)
		{
		}

		public k_SessionEventInfo(DateTime createdUtc, string source, e_SystemActivityEvent activityEvent)
		{
			CreatedUtc = createdUtc;
			Source = source;
			ActivityEvent = activityEvent;
		}

		public DateTime CreatedUtc { get; }
		public string Source { get; }
		public e_SystemActivityEvent ActivityEvent { get; }
	}
}
