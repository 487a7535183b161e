// Stand-in for the management server, the server that commands the client machines (not in the
// first commit): it speaks the client's protocol (JSON-RPC 2.0 over a WebSocket) on 127.0.0.1 and
// does the server's part and no more. It registers machines ("Register": a machine id, a GUID and
// a registration token, kept in its state file), lets registered machines log in ("Login"), sends
// them jobs ("Job": idx, name, name=value arguments, senderAddress "console"), serves files for
// "FileDownload" by id, holds values for the machines' blackboards (below StC.) that it answers
// "SynchronizeBlackboard" with, and prints every request a client sends (commands, data, job
// results, session events) as one line, answering it with no data; a screenshot's picture it writes to a
// file of the temporary folder, which it names in its place. A WebSocket to the path /repeater is a
// client's VNC relay, as at the server's VNC repeater: what it sends is printed, and SendToRelays
// sends it text (the viewer's side of the repeater is not here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common.Torrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
	public sealed class StandInServer : IDisposable
	{
		/// <summary>The address the jobs of the stand-in's console come from, which their results go back to.</summary>
		public const string ConsoleAddress = "console";

		private readonly TcpListener mk_Listener;
		private readonly TextWriter mk_Output;
		private readonly string ms_StateFile;
		private readonly JObject mk_State;
		private readonly Dictionary<string, string> mk_Files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Connection> mk_Connections = new List<Connection>();
		private readonly List<WebSocket> mk_Relays = new List<WebSocket>();

		/// <summary>Port 0 takes a free port. The state (machines, next ids) is kept in the state file if one is given.</summary>
		public StandInServer(int ai_Port, TextWriter ak_Output, string as_StateFile = null)
		{
			mk_Listener = new TcpListener(IPAddress.Loopback, ai_Port);
			mk_Output = ak_Output;
			ms_StateFile = as_StateFile;
			mk_State = as_StateFile != null && File.Exists(as_StateFile) ? JObject.Parse(File.ReadAllText(as_StateFile))
				: new JObject { ["nextMachineId"] = 1, ["nextJobIdx"] = 1, ["machines"] = new JArray() };
			mk_State["values"] = mk_State["values"] ?? new JObject(); // the values held for the machines' blackboards
		}

		public int Port => ((IPEndPoint)mk_Listener.LocalEndpoint).Port;

		/// <summary>The team's WebDAV folder (URL) given to the machines it registers, for the WebDAV jobs; none if null.</summary>
		public string TeamAppRoot { get; set; }

		/// <summary>Called with each machine that logs in.</summary>
		public event Action<int> LoggedIn;

		public void Start()
		{
			mk_Listener.Start();
			Print("listening on 127.0.0.1:{0}", Port);
			_ = AcceptAllAsync();
		}

		/// <summary>Serves the file under the id (hex) for FileDownload.</summary>
		public void ServeFile(string as_Id, string as_Path)
		{
			lock (mk_Files)
				mk_Files[FileKey(as_Id)] = as_Path;
			Print("serving {0} as file {1}", as_Path, as_Id);
		}

		/// <summary>A file id (hex) as one text, whatever its case and leading zeros.</summary>
		private static string FileKey(string as_Id) => long.Parse(as_Id, System.Globalization.NumberStyles.HexNumber).ToString("X");

		/// <summary>Sends the job to the machines logged in (or to the one given); returns its idx.</summary>
		public string SendJob(string as_Name, IDictionary<string, string> ak_Arguments, int? ai_MachineId = null)
		{
			string ls_Idx;
			lock (mk_State)
			{
				ls_Idx = (string)mk_State["nextJobIdx"];
				mk_State["nextJobIdx"] = (int)mk_State["nextJobIdx"] + 1;
				SaveState();
			}
			var lk_Job = new JObject { ["idx"] = ls_Idx, ["name"] = as_Name, ["arguments"] = JObject.FromObject(ak_Arguments), ["senderAddress"] = ConsoleAddress };
			List<Connection> lk_To;
			lock (mk_Connections)
				lk_To = mk_Connections.Where(c => c.MachineId != null && (ai_MachineId == null || c.MachineId == ai_MachineId)).ToList();
			if (lk_To.Count == 0)
				Print("no machine is logged in: job {0} '{1}' not sent", ls_Idx, as_Name);
			foreach (Connection lk_Connection in lk_To)
			{
				Print("-> machine {0} job {1} '{2}' {3}", lk_Connection.MachineId, ls_Idx, as_Name, lk_Job["arguments"].ToString(Formatting.None));
				_ = SendJobAsync(lk_Connection, lk_Job);
			}
			return ls_Idx;
		}

		/// <summary>
		/// Holds the value for the machines' blackboards under the key below StC. ("Class.Name"),
		/// in a new version; null: the machines hold it null (the server's way to drop a value).
		/// </summary>
		public void SetValue(string as_Key, JToken ak_Value)
		{
			lock (mk_State)
			{
				mk_State["values"][as_Key] = ak_Value ?? JValue.CreateNull();
				mk_State["valuesVersion"] = ((long?)mk_State["valuesVersion"] ?? 0) + 1;
				SaveState();
				Print("holding StC.{0} for the machines (version {1})", as_Key, mk_State["valuesVersion"]);
			}
		}

		/// <summary>
		/// Holds the torrent task as_Name for the machines (StC.TorrentManager.Torrents.NAME): the
		/// .torrent file's bytes, the download folder, running unless as_Action is "stop", allowed to
		/// overwrite; the options (e.g. Overwrite=false, Sync=true) set its other flags. "remove"
		/// holds null in its place.
		/// </summary>
		public void Torrent(string as_Name, string as_File, string as_Folder, string as_Action, IDictionary<string, string> ak_Options)
		{
			JObject lk_Task = null;
			if (as_Action != "remove")
			{
				lk_Task = JObject.FromObject(new k_TorrentTask { TorrentBytes = File.ReadAllBytes(as_File), DownloadDir = as_Folder, IsRunning = as_Action != "stop", Overwrite = true });
				foreach (KeyValuePair<string, string> lk_Option in ak_Options)
					lk_Task[lk_Task.Property(lk_Option.Key, StringComparison.OrdinalIgnoreCase)?.Name ?? lk_Option.Key] = bool.Parse(lk_Option.Value);
			}
			SetValue("TorrentManager.Torrents." + as_Name, lk_Task);
		}

		public void Dispose()
		{
			mk_Listener.Stop();
			lock (mk_Connections)
				mk_Connections.ForEach(c => c.Peer.Dispose());
		}

		private async Task SendJobAsync(Connection ak_Connection, JObject ak_Job)
		{
			try
			{
				await ak_Connection.Peer.RequestAsync("Job", ak_Job).ConfigureAwait(false);
				Print("<- machine {0} job {1} accepted", ak_Connection.MachineId, ak_Job["idx"]);
			}
			catch (Exception x)
			{
				Print("<- machine {0} job {1} refused: {2}", ak_Connection.MachineId, ak_Job["idx"], x.Message);
			}
		}

		private async Task AcceptAllAsync()
		{
			while (true)
			{
				TcpClient lk_Client;
				try
				{
					lk_Client = await mk_Listener.AcceptTcpClientAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					return; // stopped
				}
				_ = ServeAsync(lk_Client);
			}
		}

		/// <summary>Answers the WebSocket handshake (RFC 6455), then serves the JSON-RPC conversation.</summary>
		private async Task ServeAsync(TcpClient ak_Client)
		{
			var lk_Connection = new Connection();
			try
			{
				NetworkStream lk_Stream = ak_Client.GetStream();
				var lk_Request = new StringBuilder();
				var lk_Byte = new byte[1];
				while (!lk_Request.ToString().EndsWith("\r\n\r\n") && lk_Request.Length < 8192 && await lk_Stream.ReadAsync(lk_Byte, 0, 1).ConfigureAwait(false) == 1)
					lk_Request.Append((char)lk_Byte[0]);
				string ls_Key = lk_Request.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)
					.Where(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(18).Trim()).FirstOrDefault();
				string ls_Answer = ls_Key == null ? "HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n"
					: "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: "
						+ Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(ls_Key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"))) + "\r\n\r\n";
				byte[] lk_Answer = Encoding.ASCII.GetBytes(ls_Answer);
				await lk_Stream.WriteAsync(lk_Answer, 0, lk_Answer.Length).ConfigureAwait(false);
				if (ls_Key == null)
					return;
				WebSocket lk_Socket = WebSocketProtocol.CreateFromStream(lk_Stream, true, null, TimeSpan.Zero);
				if (lk_Request.ToString().StartsWith("GET /repeater"))
				{
					await RelayAsync(lk_Socket).ConfigureAwait(false);
					return;
				}
				lk_Connection.Peer = new JsonRpcPeer(lk_Socket, (ls_Method, lk_Params) => Task.FromResult(Answer(lk_Connection, ls_Method, lk_Params)));
				lock (mk_Connections)
					mk_Connections.Add(lk_Connection);
				await lk_Connection.Peer.Completion.ConfigureAwait(false);
			}
			catch (Exception)
			{
				// the connection broke
			}
			finally
			{
				lock (mk_Connections)
					mk_Connections.Remove(lk_Connection);
				if (lk_Connection.MachineId != null)
					Print("machine {0} disconnected", lk_Connection.MachineId);
				ak_Client.Close();
			}
		}

		/// <summary>Prints what a client's VNC relay sends, until it closes.</summary>
		private async Task RelayAsync(WebSocket ak_Socket)
		{
			lock (mk_Relays)
				mk_Relays.Add(ak_Socket);
			Print("<- relay connected");
			try
			{
				var lk_Buffer = new byte[16384];
				WebSocketReceiveResult lk_Result;
				while ((lk_Result = await ak_Socket.ReceiveAsync(new ArraySegment<byte>(lk_Buffer), default).ConfigureAwait(false)).MessageType != WebSocketMessageType.Close)
					Print("<- relay: {0}", Encoding.UTF8.GetString(lk_Buffer, 0, lk_Result.Count).TrimEnd('\n'));
			}
			finally
			{
				lock (mk_Relays)
					mk_Relays.Remove(ak_Socket);
				Print("relay closed");
			}
		}

		/// <summary>Sends the text to the VNC relays connected, as the viewer's data through the repeater.</summary>
		public void SendToRelays(string as_Text)
		{
			List<WebSocket> lk_Relays;
			lock (mk_Relays)
				lk_Relays = mk_Relays.ToList();
			foreach (WebSocket lk_Relay in lk_Relays)
				lk_Relay.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(as_Text)), WebSocketMessageType.Binary, true, default).Wait();
			Print("-> relay ({0}): {1}", lk_Relays.Count, as_Text.TrimEnd('\n'));
		}

		private JToken Answer(Connection ak_Connection, string as_Method, JToken ak_Params)
		{
			switch (as_Method)
			{
				case "Register":
					return Register(ak_Params);
				case "Login":
					return Login(ak_Connection, ak_Params);
			}
			if (ak_Connection.MachineId == null)
				throw new JsonRpcException(401, "Log in first.");
			if (as_Method == "Screenshot")
				SaveScreenshot(ak_Connection, (JObject)ak_Params["data"]);
			Print("<- machine {0} {1}{2}: {3}", ak_Connection.MachineId, as_Method, ak_Params?["address"]?.Type == JTokenType.String ? " (to " + ak_Params["address"] + ")" : string.Empty,
				ak_Params?["data"]?.ToString(Formatting.None));
			if (as_Method == "SynchronizeBlackboard")
				return Values(ak_Connection, (string)ak_Params["data"]?["className"]);
			if (as_Method != "FileDownload")
				return null;
			string ls_Path;
			lock (mk_Files)
				mk_Files.TryGetValue(FileKey((string)ak_Params["data"]["fileId"]), out ls_Path);
			if (ls_Path == null)
				throw new JsonRpcException(404, "No file with id " + ak_Params["data"]["fileId"] + ".");
			byte[] lk_Content = File.ReadAllBytes(ls_Path);
			long ll_Offset = Math.Min((long?)ak_Params["data"]["offset"] ?? 0, lk_Content.Length);
			return new JObject { ["name"] = Path.GetFileName(ls_Path), ["content"] = Convert.ToBase64String(lk_Content, (int)ll_Offset, lk_Content.Length - (int)ll_Offset) };
		}

		/// <summary>The values held for the machines below StC.CLASSNAME. (all without one), with their version as blackboardId.</summary>
		private JObject Values(Connection ak_Connection, string as_ClassName)
		{
			string ls_Prefix = string.IsNullOrEmpty(as_ClassName) ? string.Empty : as_ClassName + ".";
			JObject lk_Values;
			JToken lk_Version;
			lock (mk_State)
			{
				lk_Values = new JObject(((JObject)mk_State["values"]).Properties().Where(p => p.Name.StartsWith(ls_Prefix, StringComparison.Ordinal)));
				lk_Version = mk_State["valuesVersion"];
			}
			Print("-> machine {0} values of version {1}: {2}", ak_Connection.MachineId, lk_Version, string.Join(", ", lk_Values.Properties().Select(p => p.Name)));
			return new JObject { ["blackboardId"] = lk_Version, ["values"] = lk_Values };
		}

		/// <summary>Writes the picture to the temporary folder and puts the file's path in place of its content.</summary>
		private static void SaveScreenshot(Connection ak_Connection, JObject ak_Data)
		{
			string ls_File = Path.Combine(Path.GetTempPath(), "screenshot-" + ak_Connection.MachineId + "-" + ak_Data["jobIdx"] + Path.GetExtension((string)ak_Data["name"]));
			File.WriteAllBytes(ls_File, Convert.FromBase64String((string)ak_Data["content"]));
			ak_Data.Remove("content");
			ak_Data["file"] = ls_File;
		}

		private JToken Register(JToken ak_Params)
		{
			Print("<- Register: {0}", ak_Params.ToString(Formatting.None));
			JObject lk_Machine;
			lock (mk_State)
			{
				var lk_Machines = (JArray)mk_State["machines"];
				string ls_Previous = (string)ak_Params["previousGuid"];
				lk_Machines.Where(m => ls_Previous != null && (string)m["guid"] == ls_Previous).ToList().ForEach(m => m.Remove());
				int li_Id = (int)mk_State["nextMachineId"];
				mk_State["nextMachineId"] = li_Id + 1;
				var lk_Token = new byte[16];
				using (var lk_Random = RandomNumberGenerator.Create())
					lk_Random.GetBytes(lk_Token);
				lk_Machine = new JObject
				{
					["machineId"] = li_Id,
					["machineName"] = (string)ak_Params["displayName"] ?? "Machine " + li_Id,
					["guid"] = Guid.NewGuid().ToString(),
					["registrationToken"] = Convert.ToBase64String(lk_Token)
				};
				lk_Machines.Add(lk_Machine);
				SaveState();
			}
			Print("-> registered machine {0} '{1}' guid {2}", lk_Machine["machineId"], lk_Machine["machineName"], lk_Machine["guid"]);
			// The web services (the address the client's VNC relay connects to) are this server's.
			return new JObject(lk_Machine.Properties()) { ["webServicesHost"] = "127.0.0.1", ["webServicesPort"] = Port, ["teamAppRoot"] = TeamAppRoot };
		}

		private JToken Login(Connection ak_Connection, JToken ak_Params)
		{
			JToken lk_Machine;
			lock (mk_State)
				lk_Machine = mk_State["machines"].FirstOrDefault(m => (string)m["guid"] == (string)ak_Params["guid"] && (string)m["registrationToken"] == (string)ak_Params["registrationToken"]);
			if (lk_Machine == null)
			{
				Print("<- Login refused: no machine with guid {0} and that token", ak_Params["guid"]);
				throw new JsonRpcException(401, "No machine is registered with this GUID and token.");
			}
			ak_Connection.MachineId = (int)lk_Machine["machineId"];
			Print("<- Login: machine {0} '{1}'", ak_Connection.MachineId, lk_Machine["machineName"]);
			Task.Run(() => LoggedIn?.Invoke(ak_Connection.MachineId.Value));
			return new JObject { ["machineId"] = lk_Machine["machineId"], ["machineName"] = lk_Machine["machineName"] };
		}

		private void SaveState()
		{
			if (ms_StateFile != null)
				File.WriteAllText(ms_StateFile, mk_State.ToString());
		}

		private void Print(string as_Format, params object[] ak_Args)
		{
			lock (mk_Output)
			{
				mk_Output.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(as_Format, ak_Args));
				mk_Output.Flush();
			}
		}

		private sealed class Connection
		{
			public JsonRpcPeer Peer;
			public int? MachineId;
		}
	}
}
