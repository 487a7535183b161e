using System.Collections.Generic;

namespace Dralevio.Common.LogMessages
{
	/// <summary>
	/// The client's message log: messages with a type number, level, facility, text and named
	/// parameters.
	/// </summary>
	public interface IMessageLog
	{
		/// <summary>Raised after each message that was written (not filtered out).</summary>
		event LogMessageHandler MessageWritten;

		void Write(short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);

		void Error(string as_Text);
		void Error(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters = null);
		void Notification(string as_Text);
		void Notification(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
		void Warning(string as_Text);
		void Warning(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
	}
}
