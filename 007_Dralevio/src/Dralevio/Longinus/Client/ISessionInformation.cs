using System;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// Turns system, user and application events into log messages and session events for the
	/// server. A duplicate of an application event is sent without a log message.
	/// </summary>
	public interface ISessionInformation
	{
		/// <summary>Raised after each application event: the application, the event and when it happened.</summary>
		event Action<(string, e_SystemActivityEvent, DateTimeOffset)> AppEvent;

		/// <summary>Sends a system, user or application event by the range it falls in.</summary>
		void SendSessionInformation(string as_SourceName, e_SystemActivityEvent ae_Event);
		void SendSystemEvent(string as_SourceName, e_SystemActivityEvent ae_Event);
		void SendUserEvent(string as_FullUserName, e_SystemActivityEvent ae_Event);
		void SendAppEvent(string as_AppName, e_SystemActivityEvent ae_Event);
		void SendAppEvent(string as_AppName, e_SystemActivityEvent ae_Event, DateTimeOffset ar_Created);
		void SendDuplicateOfAppStarted(string as_AppName);
		void SendDuplicateOfAppClosed(string as_AppName);
	}
}
