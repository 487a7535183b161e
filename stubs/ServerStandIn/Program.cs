// Stand-in for the management server (see StandInServer): the console program around it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ServerStandIn
{
	static class Program
	{
		const string Usage = @"ServerStandIn.exe PORT [--state FILE] [--webdav URL] [--file ID=PATH ...] [--job NAME [NAME=VALUE ...]]
  PORT            the port on 127.0.0.1 to listen on (0: a free one)
  --state FILE    where the registered machines are kept (default ServerStandIn.state.json beside it)
  --webdav URL    the team's WebDAV folder given to the machines it registers
  --file ID=PATH  serves the file for FileDownload under the id (hex)
  --job NAME ...  sends this job (the rest of the line) to each machine once, when it logs in
Then, one command a line from standard input:
  job NAME [NAME=VALUE ...]   sends the job to the machines logged in (""NAME=A VALUE"" for spaces)
  file ID=PATH                serves a file
  relay TEXT                  sends the text (and a line end) to the VNC relays connected at /repeater
  torrent NAME FILE DIR [run|stop|remove] [Overwrite=false] [Sync=true]
                              holds the torrent task NAME (the .torrent FILE, the download folder DIR)
                              for the machines, which job Command ClassName=TorrentManager brings over
  quit
Without standard input it serves until killed.";

		static int Main(string[] args)
		{
			if (args.Length == 0 || !int.TryParse(args[0], out int li_Port))
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			string ls_State = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerStandIn.state.json");
			var lk_Files = new List<string>();
			string ls_WebDav = null;
			List<string> lk_Job = null;
			for (int li_Arg = 1; li_Arg < args.Length; li_Arg++)
			{
				if (args[li_Arg] == "--job")
				{
					lk_Job = args.Skip(li_Arg + 1).ToList();
					break;
				}
				if (args[li_Arg] == "--state" && li_Arg + 1 < args.Length)
					ls_State = args[++li_Arg];
				else if (args[li_Arg] == "--webdav" && li_Arg + 1 < args.Length)
					ls_WebDav = args[++li_Arg];
				else if (args[li_Arg] == "--file" && li_Arg + 1 < args.Length)
					lk_Files.Add(args[++li_Arg]);
			}

			using (var lk_Server = new StandInServer(li_Port, Console.Out, ls_State) { TeamAppRoot = ls_WebDav })
			{
				lk_Server.Start();
				lk_Files.ForEach(f => ServeFile(lk_Server, f));
				if (lk_Job != null && lk_Job.Count > 0)
				{
					var lk_Sent = new HashSet<int>();
					lk_Server.LoggedIn += li_Machine =>
					{
						lock (lk_Sent)
							if (!lk_Sent.Add(li_Machine))
								return;
						lk_Server.SendJob(lk_Job[0], Arguments(lk_Job.Skip(1)), li_Machine);
					};
				}
				string ls_Line;
				while ((ls_Line = Console.ReadLine()) != null && ls_Line.Trim() != "quit")
				{
					List<string> lk_Words = Regex.Matches(ls_Line, @"(""[^""]*""|\S)+").Cast<Match>().Select(m => m.Value.Replace("\"", string.Empty)).ToList();
					if (lk_Words.Count >= 2 && lk_Words[0] == "job")
						lk_Server.SendJob(lk_Words[1], Arguments(lk_Words.Skip(2)));
					else if (lk_Words.Count > 0 && lk_Words[0] == "relay")
						lk_Server.SendToRelays(ls_Line.Trim().Substring(5).Trim() + "\n");
					else if (lk_Words.Count >= 4 && lk_Words[0] == "torrent")
						try
						{
							lk_Server.Torrent(lk_Words[1], lk_Words[2], lk_Words[3], lk_Words.Skip(4).FirstOrDefault(w => !w.Contains("=")), Arguments(lk_Words.Skip(4).Where(w => w.Contains("="))));
						}
						catch (Exception x) when (x is System.IO.IOException || x is UnauthorizedAccessException || x is FormatException)
						{
							Console.WriteLine("torrent: " + x.Message);
						}
					else if (lk_Words.Count == 2 && lk_Words[0] == "file")
						ServeFile(lk_Server, lk_Words[1]);
					else if (lk_Words.Count > 0)
						Console.WriteLine(Usage);
				}
				if (ls_Line == null)
					System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); // no console: serve until killed
			}
			return 0;
		}

		static void ServeFile(StandInServer ak_Server, string as_IdAndPath)
		{
			int li_Equals = as_IdAndPath.IndexOf('=');
			ak_Server.ServeFile(as_IdAndPath.Substring(0, li_Equals), as_IdAndPath.Substring(li_Equals + 1));
		}

		static Dictionary<string, string> Arguments(IEnumerable<string> ak_Words)
		{
			return ak_Words.Select(w => w.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
		}
	}
}
