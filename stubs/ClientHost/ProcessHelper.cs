// Stand-in for the host's process helper (IProcessHelper), which on the original host starts
// programs in the console user's session from the client service. Here the client runs in the
// user's session already: it starts the process itself, and finds the processes of an executable
// by the file their /proc/ID/exe link points to (symbolic links of the path resolved).
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mono.Unix;
using SiteKiosk.Remote.Client;

namespace ClientHost
{
	public sealed class ProcessHelper : IProcessHelper
	{
		public Process StartVisibleInConsoleSession(bool ab_ShowWindow, ProcessStartInfo ak_StartInfo)
		{
			ak_StartInfo.UseShellExecute = false;
			ak_StartInfo.CreateNoWindow = !ab_ShowWindow;
			return Process.Start(ak_StartInfo);
		}

		public Process[] GetProcessesByExecutable(string as_Executable)
		{
			string ls_File = UnixPath.GetCompleteRealPath(Path.GetFullPath(as_Executable));
			return PerformanceCounterHelper.ProcessIds()
				.Where(d => ExecutableOf(d) == ls_File).Select(Open).Where(p => p != null).ToArray();
		}

		private static string ExecutableOf(string as_Id)
		{
			try
			{
				return new UnixSymbolicLinkInfo("/proc/" + as_Id + "/exe").ContentsPath;
			}
			catch
			{
				return null;
			}
		}

		private static Process Open(string as_Id)
		{
			try
			{
				return Process.GetProcessById(int.Parse(as_Id));
			}
			catch
			{
				return null;
			}
		}
	}
}
