using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using SiteKiosk.Remote.Client;
using Tests.Stores;
using Xunit;

namespace Tests.Apps
{
	/// <summary>
	/// The launcher's client (a RunningClient, its probe just before the application tracker) on a
	/// data folder of its own, its main configuration given; Dispose stops it and ends the programs it
	/// watched.
	/// </summary>
	public sealed class AppsClient : IDisposable
	{
		private readonly RunningClient mk_Client;
		private readonly List<string> mk_Programs = new List<string>();

		public AppsClient(Func<AppsClient, XElement> ak_MainConfig = null, Action<IServiceLocator> ak_OnInitialize = null, string as_GeoPosition = null, string as_ServiceBaseAddress = null)
		{
			Data = Path.Combine(Path.GetTempPath(), "apps-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Data, "Config"));
			new XDocument(new XElement("Configuration", ak_MainConfig?.Invoke(this))).Save(Path.Combine(Data, "Config", "Client.config"));
			mk_Client = new RunningClient(Data, ak_OnInitialize, "ApplicationTrackerComponent", as_GeoPosition, as_ServiceBaseAddress);
		}

		public string Data { get; }

		public IServiceLocator Locator => mk_Client.Locator;

		public T Find<T>() where T : class => mk_Client.Find<T>();

		/// <summary>A program of this machine (sleep) copied under a name of its own into the data folder.</summary>
		public string Program(string as_Name)
		{
			string s_Path = Path.Combine(Data, as_Name, as_Name);
			Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
			File.Copy("/bin/sleep", s_Path);
			Process.Start("chmod", "+x " + s_Path).WaitForExit();
			mk_Programs.Add(s_Path);
			return s_Path;
		}

		/// <summary>A monitored application of the main configuration (element MonitoredApps).</summary>
		public static XElement MonitoredApps(params XElement[] ak_Applications) =>
			new XElement("MonitoredApps", new XElement("Applications", ak_Applications));

		public static XElement Application(string as_Executable, params object[] ak_Settings) =>
			new XElement("Application", new XElement("Executable", as_Executable), new XElement("Arguments", "600"), ak_Settings);

		public Process[] Processes(string as_Program) => Find<IProcessHelper>().GetProcessesByExecutable(as_Program);

		/// <summary>The session events waiting to be sent to the server.</summary>
		public k_SessionEventInfo[] SessionEvents()
		{
			Find<IBlackboardManager>().Get(k_ClassPath<Local.Client.SessionEvents>.FN).TryGetValue(null, out k_SessionEventInfo[] k_Events);
			return k_Events ?? new k_SessionEventInfo[0];
		}

		public ILogMessage[] Messages() => Find<ILogManager>().GetMessages(null, m => true, false, out _, out _).ToArray();

		/// <summary>Waits up to the seconds given for the condition.</summary>
		public static void WaitFor(Func<bool> ak_Condition, string as_What, int ai_Seconds = 20)
		{
			for (int i = 0; i < ai_Seconds * 10 && !ak_Condition(); i++)
				Thread.Sleep(100);
			Assert.True(ak_Condition(), "Waited in vain for: " + as_What);
		}

		public void Dispose()
		{
			mk_Client.Dispose();
			foreach (string s_Program in mk_Programs)
				foreach (Process k_Process in new ClientHost.ProcessHelper().GetProcessesByExecutable(s_Program))
					k_Process.Kill();
		}
	}
}
