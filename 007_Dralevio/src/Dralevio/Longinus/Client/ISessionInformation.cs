using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// Turns system, user and application events into log messages and session events for the
	/// server.
	/// </summary>
	public interface ISessionInformation
	{
		void SendSystemEvent(string as_SourceName, e_SystemActivityEvent ae_Event);
		void SendUserEvent(string as_FullUserName, e_SystemActivityEvent ae_Event);
	}
}
