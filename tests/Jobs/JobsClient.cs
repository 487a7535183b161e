using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServerStandIn;
using Tests.Apps;
using Tests.Stores;

namespace Tests.Jobs
{
	/// <summary>
	/// The server stand-in on a free port and the launcher's client, registered with it and started
	/// again (the job creator loads on a start that finds the client registered); shared by the job
	/// tests, which send it jobs with the files and folders of a temporary folder.
	/// </summary>
	public class JobsClient : IDisposable
	{
		private readonly StringWriter mk_Output = new StringWriter();
		private readonly string ms_Data;

		public JobsClient() : this(null, null)
		{
		}

		/// <summary>ak_Setup sees the server before the client registers; ak_Registered is called once it logged in registered, before it starts again.</summary>
		protected JobsClient(Action<StandInServer> ak_Setup, Action<JobsClient> ak_Registered)
		{
			Server = new StandInServer(0, mk_Output);
			ak_Setup?.Invoke(Server);
			Server.Start();
			using (var k_First = new RunningClient())
			{
				ms_Data = k_First.Data;
				string s_Login = Path.Combine(ms_Data, "Registration", "login.tmp");
				File.WriteAllText(s_Login, "{\"serverName\":\"127.0.0.1\",\"port\":" + Server.Port + ",\"displayName\":\"Kiosk 6\"}");
				File.Move(s_Login, Path.ChangeExtension(s_Login, ".json"));
				WaitFor(() => Output.Contains("Login: machine 1"), "the login");
				ak_Registered?.Invoke(this);
			}
			Restart();
			Folder = Directory.CreateDirectory(Path.Combine(ms_Data, "Files")).FullName;
		}

		public StandInServer Server { get; }

		public RunningClient Client { get; private set; }

		/// <summary>Stops the client (if it runs), calls ak_Stopped, and starts it again on its data folder; returns once it logged in again.</summary>
		public void Restart(Action ak_Stopped = null)
		{
			int i_Logins = Output.Split('\n').Count(l => l.Contains("Login: machine 1"));
			Client?.Dispose();
			ak_Stopped?.Invoke();
			Client = new RunningClient(ms_Data);
			WaitFor(() => Output.Split('\n').Count(l => l.Contains("Login: machine 1")) == i_Logins + 1, "the login after the start");
		}

		/// <summary>A folder of the client's data folder for the jobs' files.</summary>
		public string Folder { get; }

		public string Output
		{
			get
			{
				lock (mk_Output)
					return mk_Output.ToString();
			}
		}

		public static void WaitFor(Func<bool> ak_Condition, string as_What) => AppsClient.WaitFor(ak_Condition, as_What, 30);

		/// <summary>A new folder below Folder, with the files given as name and text.</summary>
		public string NewFolder(string as_Name, params string[] ak_Files) => NewFolder(Folder, as_Name, ak_Files);

		/// <summary>A new folder below as_Parent, with the files given as name and text.</summary>
		internal static string NewFolder(string as_Parent, string as_Name, string[] ak_Files)
		{
			string s_Folder = Directory.CreateDirectory(Path.Combine(as_Parent, as_Name)).FullName;
			foreach (string s_File in ak_Files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(s_Folder, s_File)));
				File.WriteAllText(Path.Combine(s_Folder, s_File), s_File);
			}
			return s_Folder;
		}

		/// <summary>Sends the job (arguments as name, value, …) and returns its idx at once.</summary>
		public string Send(string as_Name, params string[] ak_Arguments)
		{
			var k_Arguments = new Dictionary<string, string>();
			for (int i = 0; i + 1 < ak_Arguments.Length; i += 2)
				k_Arguments[ak_Arguments[i]] = ak_Arguments[i + 1];
			return Server.SendJob(as_Name, k_Arguments);
		}

		/// <summary>Sends the job (arguments as name, value, …) and returns the last result it sends once it ran: the JobResult line whose state is no longer Running.</summary>
		public string Run(string as_Name, params string[] ak_Arguments)
		{
			string s_Idx = Send(as_Name, ak_Arguments);
			string s_Start = "JobResult (to console): {\"jobIdx\":\"" + s_Idx + "\"";
			string s_Line = null;
			WaitFor(() => (s_Line = Output.Split('\n').LastOrDefault(l => l.Contains(s_Start) && !l.Contains("Running\""))) != null, "the result of " + as_Name);
			return s_Line;
		}

		public virtual void Dispose()
		{
			Client.Dispose();
			Server.Dispose();
		}
	}
}
