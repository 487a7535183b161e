using System.IO;
using System.Linq;
using Tests.Jobs;

namespace Tests.Sync
{
	/// <summary>
	/// The job tests' registered client (JobsClient), registered with the WebDAV server as the
	/// team's folder, and told at registration (job Dralevio.SetConfigParam) that its VNC relay's
	/// repeater is the server stand-in's, at ws://127.0.0.1:PORT/repeater.
	/// </summary>
	public sealed class SyncClient : JobsClient
	{
		public SyncClient() : this(new WebDavServer())
		{
		}

		private SyncClient(WebDavServer ak_WebDav)
			: base(s => s.TeamAppRoot = ak_WebDav.Url, c => c.Run("Dralevio.SetConfigParam", "configFile", "StC.VNC.Repeater.ServerWsEndpoint", "value", "ws://127.0.0.1:" + c.Server.Port + "/repeater"))
		{
			WebDav = ak_WebDav;
		}

		public WebDavServer WebDav { get; }

		/// <summary>Waits for a result of the job that holds the text (e.g. "\"state\":\"Finished\"") and returns it.</summary>
		public string Result(string as_Idx, string as_Text)
		{
			string s_Start = "JobResult (to console): {\"jobIdx\":\"" + as_Idx + "\"", s_Line = null;
			WaitFor(() => (s_Line = Output.Split('\n').LastOrDefault(l => l.Contains(s_Start) && l.Contains(as_Text))) != null, "a result of job " + as_Idx + " with " + as_Text);
			return s_Line;
		}

		public override void Dispose()
		{
			base.Dispose();
			WebDav.Dispose();
		}
	}
}
