namespace Dralevio.Common
{
	/// <summary>Names of the events of the machine's sessions raised on the event broker.</summary>
	public static class k_EventNames
	{
		/// <summary>A session was attached to the physical console.</summary>
		public const string m_ConsoleEstablished = "ConsoleEstablished";

		/// <summary>A user logged on to or off a session: EventArgs&lt;e_SystemActivityEvent&gt; SessionLoggedIn or SessionLoggedOut.</summary>
		public const string m_SessionLoggedIn = "SessionLoggedIn";
	}
}
