using System.Diagnostics;

namespace SiteKiosk.Remote.Client
{
	/// <summary>The host's help with processes of the console session (the client itself runs as a service).</summary>
	public interface IProcessHelper
	{
		/// <summary>Starts a process in the session at the console; ab_ShowWindow says whether its window shows.</summary>
		Process StartVisibleInConsoleSession(bool ab_ShowWindow, ProcessStartInfo ak_StartInfo);

		/// <summary>The processes that run the executable file.</summary>
		Process[] GetProcessesByExecutable(string as_Executable);
	}
}
