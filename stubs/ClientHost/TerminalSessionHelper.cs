// Stand-in for the host's terminal-session helper (ITerminalSessionHelper): the physical console
// has a session when the kernel names an active virtual console (/sys/class/tty/tty0/active).
using System.IO;
using SiteKiosk.Remote.Client;

namespace ClientHost
{
	public sealed class TerminalSessionHelper : ITerminalSessionHelper
	{
		private const string ActiveConsole = "/sys/class/tty/tty0/active";

		public bool IsPhysicalConsoleExist()
		{
			return File.Exists(ActiveConsole) && File.ReadAllText(ActiveConsole).Trim().Length > 0;
		}
	}
}
