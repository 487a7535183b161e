using System;
using System.Collections.Generic;

namespace Dralevio.Common.LogMessages
{
	public delegate void LogMessageHandler(ILogMessage ak_Message);

	/// <summary>A message of the client's log.</summary>
	public interface ILogMessage
	{
		DateTime UtcTime { get; }
		DateTime LocalTime { get; }
		short Type { get; }
		e_LogLevel Level { get; }
		string Facility { get; }
		string Text { get; }
		IDictionary<string, string> Parameters { get; }
	}

	/// <summary>The levels under the names the log manager compares them by.</summary>
	public static class LogMessage
	{
		public const e_LogLevel e_LogLevel_Error = e_LogLevel.Error;
	}

	[Serializable]
	public class k_LogMessage : ILogMessage
	{
		public k_LogMessage()
			: this(DateTime.UtcNow, 0, e_LogLevel.Info, null, string.Empty, null)
		{
		}

		/// <summary>A message created at the UTC time given; its local time is that of this machine's time zone.</summary>
		public k_LogMessage(DateTime ar_UtcTime, short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
			: this(ar_UtcTime, ar_UtcTime + TimeZoneInfo.Local.GetUtcOffset(ar_UtcTime), aw_Type, ae_Level, as_Facility, as_Text, ak_Parameters)
		{
		}

		public k_LogMessage(DateTime ar_UtcTime, DateTime ar_LocalTime, short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
		{
			UtcTime = ar_UtcTime;
			LocalTime = ar_LocalTime;
			Type = aw_Type;
			Level = ae_Level;
			Facility = as_Facility;
			Text = as_Text;
			Parameters = ak_Parameters;
		}

		public DateTime UtcTime { get; }
		public DateTime LocalTime { get; }
		public short Type { get; }
		public e_LogLevel Level { get; }
		public string Facility { get; }
		public string Text { get; }
		public IDictionary<string, string> Parameters { get; }

		/// <summary>The local time's offset from UTC in minutes.</summary>
		public int TZOffsetMinutes => (int)(LocalTime - UtcTime).TotalMinutes;
	}
}
