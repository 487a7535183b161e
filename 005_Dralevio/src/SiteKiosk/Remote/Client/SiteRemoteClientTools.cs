using System;
using System.IO;

namespace SiteKiosk.Remote.Client
{
	public static class SiteRemoteClientTools
	{
		/// <summary>The session monitor, the host program beside the client that puts a process's window on top.</summary>
		public static string GetSessionMonitorFullPath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SessionMonitor.exe");
	}
}
