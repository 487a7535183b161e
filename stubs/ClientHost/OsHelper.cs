// Stand-in for the host's operating-system helper (IOsHelper): it does not log the user off,
// restart or shut down this machine; it records each request (Requests) and logs it.
using System.Collections.Generic;
using Dralevio.Framework.Diagnostic;
using SiteKiosk.Remote.Client;

namespace ClientHost
{
	public sealed class OsHelper : IOsHelper
	{
		private static readonly ILogger Log = LoggerFactory.Default.Create(typeof(OsHelper));
		private readonly List<string> mk_Requests = new List<string>();

		/// <summary>The requests so far, in order: LogoffUser, Restart, Shutdown.</summary>
		public string[] Requests
		{
			get { lock (mk_Requests) return mk_Requests.ToArray(); }
		}

		public void LogoffUser() => Record(nameof(LogoffUser));

		public void Restart() => Record(nameof(Restart));

		public void Shutdown() => Record(nameof(Shutdown));

		private void Record(string as_Request)
		{
			lock (mk_Requests)
				mk_Requests.Add(as_Request);
			Log.Warn("{0} requested; recorded only, this machine keeps running.", as_Request);
		}
	}
}
