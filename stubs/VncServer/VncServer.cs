// Stand-in for the VNC server of the client machine (a host program, not in the first commit).
// A VNC server started for a remote session connects, in reverse mode, to the client's relay: the
// TCP port on this machine that the job ActivateScreen opens (blackboard item
// Local.VNC.Unwebsockify.TcpListenerPort). This one connects to 127.0.0.1 on that port, sends the
// RFB protocol's version greeting as a VNC server does, prints each text that arrives and sends
// each line of its standard input. It draws no screen.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace VncServer
{
	public sealed class VncServerStandIn : IDisposable
	{
		/// <summary>The greeting of a VNC server (RFB protocol 3.8), the first bytes it sends.</summary>
		public const string Greeting = "RFB 003.008\n";

		private readonly TcpClient mk_Client = new TcpClient();
		private readonly StringBuilder mk_Received = new StringBuilder();
		private NetworkStream mk_Stream;

		/// <summary>Called with each text that arrives.</summary>
		public event Action<string> Arrived;

		/// <summary>What arrived so far.</summary>
		public string Received
		{
			get
			{
				lock (mk_Received)
					return mk_Received.ToString();
			}
		}

		/// <summary>Connects to the relay's port on 127.0.0.1 and sends the greeting.</summary>
		public void Connect(int ai_Port)
		{
			mk_Client.Connect("127.0.0.1", ai_Port);
			mk_Stream = mk_Client.GetStream();
			Send(Greeting);
			_ = ReceiveAllAsync();
		}

		public void Send(string as_Text)
		{
			byte[] lk_Bytes = Encoding.UTF8.GetBytes(as_Text);
			mk_Stream.Write(lk_Bytes, 0, lk_Bytes.Length);
		}

		private async Task ReceiveAllAsync()
		{
			var lk_Buffer = new byte[16384];
			int li_Count;
			try
			{
				while ((li_Count = await mk_Stream.ReadAsync(lk_Buffer, 0, lk_Buffer.Length).ConfigureAwait(false)) > 0)
				{
					string ls_Text = Encoding.UTF8.GetString(lk_Buffer, 0, li_Count);
					lock (mk_Received)
						mk_Received.Append(ls_Text);
					Arrived?.Invoke(ls_Text);
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			Arrived?.Invoke(null);
		}

		public void Dispose() => mk_Client.Close();
	}

	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1 || !int.TryParse(args[0], out int li_Port))
			{
				Console.Error.WriteLine("VncServer.exe PORT   connects to the client's relay on 127.0.0.1:PORT; then each line of standard input is sent");
				return 2;
			}
			using (var lk_Server = new VncServerStandIn())
			{
				lk_Server.Arrived += t => Console.WriteLine(t == null ? "relay closed" : "<- " + t.TrimEnd('\n'));
				lk_Server.Connect(li_Port);
				Console.WriteLine("connected to 127.0.0.1:{0}, sent {1}", li_Port, VncServerStandIn.Greeting.TrimEnd('\n'));
				string ls_Line;
				while ((ls_Line = Console.ReadLine()) != null)
					lk_Server.Send(ls_Line + "\n");
			}
			return 0;
		}
	}
}
