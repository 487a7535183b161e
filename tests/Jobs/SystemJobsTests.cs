/*
 * Adds to ClientJobsTests the jobs that reach the operating system, scripts, the screen,
 * configuration, the blackboard and WMI, checking results against what the test process sees on
 * its own host. Several tests look up services of the running client with Find and read its state
 * right after the job ends; others poll, since the result may come before the effect. WmiInstance
 * parses the latest WmiData line, and Display makes sure an X display with screens exists before a
 * screen test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using System.Windows.Forms;
using Dralevio.Collections.SpecializedT;
using Dralevio.Configuration.Manager;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.JobSystem;
using SiteKiosk.Remote.Client;
using Tests.Cct900;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The system, script, run, screen, configuration, maintenance, blackboard and WMI jobs, sent by
	/// the server stand-in to the running client.
	/// </summary>
	public sealed partial class ClientJobsTests
	{
		/// <summary>The first instance of the last WMI data the client sent, as property name and value.</summary>
		private Dictionary<string, string> WmiInstance()
		{
			// Sent returns the whole log line, so the JSON starts at its first brace.
			string s_Data = Sent("WmiData");
			var k_Instance = Newtonsoft.Json.Linq.JObject.Parse(s_Data.Substring(s_Data.IndexOf('{')))["instances"][0];
			// Each property's Value is a list; only its first element is kept.
			return k_Instance["Properties"].ToDictionary(p => (string)p["Name"], p => (string)p["Value"][0]);
		}

		/// <summary>An X display for the screen and the monitors, which this process keeps open (Xvfb ends when its last client leaves).</summary>
		private static void Display()
		{
			VirtualDisplay.Ensure();
			Assert.NotEmpty(Screen.AllScreens);
		}

		[Fact]
		public void MachineInfoJobSendsTheMachinesInformation()
		{
			Succeeded(mk_Jobs.Run("MachineInfoJob"));
			Assert.Contains("\"computerName\":\"" + Environment.MachineName + "\",\"machineId\":1", Sent("MachineInfo"));
		}

		[Fact]
		public void WindowsCmdHandsTheLogoffToTheKioskAndAMinuteLaterAsksTheOperatingSystem()
		{
			var k_Os = (ClientHost.OsHelper)mk_Jobs.Client.Find<IOsHelper>();
			// Counts the OS requests made so far, so only those this job adds are checked.
			int i_Before = k_Os.Requests.Length;
			Succeeded(mk_Jobs.Run("WindowsCmd", "WindowsCmd", "Logoff"));
			Assert.Contains(mk_Jobs.Client.Find<IJobPool>().GetJobs("WindowsCmd"), j => j.Params["WindowsCmd"] == "Logoff");
			// Right after the job the logoff sits in the job pool and nothing has reached the OS
			// helper yet.
			Assert.Empty(k_Os.Requests.Skip(i_Before));
			// Polls once a second, for up to 90 seconds, until the delayed request arrives.
			for (int i = 0; i < 90 && k_Os.Requests.Length == i_Before; i++)
				Thread.Sleep(1000);
			Assert.Equal(new[] { "LogoffUser" }, k_Os.Requests.Skip(i_Before));
		}

		[Fact]
		public void ScriptJobHandsAPowerShellScriptToTheRuntime()
		{
			// A fresh Guid makes the script text unique, so finding it in PowerShell.Scripts
			// proves this run handed it over.
			string s_Script = "Write-Output " + Guid.NewGuid();
			Assert.Contains("\"state\":\"Finished\",\"result\":\"0\"", mk_Jobs.Run("Script", "ScriptLanguage", "powershell", "Script", s_Script, "TimeoutSeconds", "10"));
			Assert.Contains(s_Script, PowerShell.Scripts);
		}

		[Fact]
		public void ScriptJobHandsJavaScriptToTheJobPoolAndTakesTheKiosksAnswerAsItsResult()
		{
			IJobPool k_Pool = mk_Jobs.Client.Find<IJobPool>();
			// Send rather than Run, because the result only comes after the kiosk's answer set
			// below.
			string s_Idx = mk_Jobs.Send("Script", "ScriptLanguage", "JavaScript", "Script", "1 + 1", "TimeoutSeconds", "10");
			JobsClient.WaitFor(() => k_Pool.GetJobs("script").Any(j => j.Id == s_Idx && j.Params["Script"] == "1 + 1"), "the script in the job pool");
			// As the kiosk answers: it takes the job and sets its response.
			k_Pool.MarkAsReceived(new[] { s_Idx });
			k_Pool.SetResponse(new k_Response { Id = s_Idx, Error = new k_ResponseError { Code = 7, Message = "script failed" } });
			// After the response is set and JobControl is sent, the expected final result carries
			// its code 7 and message as a PermanentError, and the job is gone from the pool.
			mk_Jobs.Send("JobControl", "job-idx", s_Idx, "command", "Run");
			JobsClient.WaitFor(() => mk_Jobs.Output.Contains("{\"jobIdx\":\"" + s_Idx + "\",\"name\":\"Script\",\"state\":\"Finished\",\"result\":\"PermanentError\",\"errorCode\":7,\"errorMessage\":\"script failed\""), "the kiosk's answer as the result");
			Assert.Null(k_Pool.GetJobInfo(s_Idx));
		}

		[Fact]
		public void RunJobStartsTheProgramWithItsArgumentsInTheFolder()
		{
			string s_Folder = mk_Jobs.NewFolder("run");
			Succeeded(mk_Jobs.Run("RunJob", "Executable", "/bin/sh", "Arguments", "-c \"pwd > ran.txt\"", "WorkingDirectory", s_Folder));
			string s_Ran = Path.Combine(s_Folder, "ran.txt");
			// The program may still be running after the job's result, so the file is awaited.
			JobsClient.WaitFor(() => File.Exists(s_Ran) && File.ReadAllText(s_Ran).Length > 0, "the program's output");
			Assert.Equal(s_Folder, File.ReadAllText(s_Ran).Trim());
		}

		[Fact]
		public void ScreenCaptureJobSendsAPictureOfTheDisplayAtTheSizeAsked()
		{
			Display();
			Succeeded(mk_Jobs.Run("ScreenCaptureJob", "Width", "320", "Height", "240"));
			string s_Data = Sent("Screenshot");
			// resolutionX reports the display's own width, not the requested 320.
			Assert.Contains("\"display\":0,\"resolutionX\":" + Screen.AllScreens[0].Bounds.Width + ",", s_Data);
			// The path runs from after "file":" (8 characters) to the end of the line, minus the
			// closing quote and brace.
			string s_File = s_Data.Substring(s_Data.IndexOf("\"file\":\"") + 8).TrimEnd('}', '"');
			byte[] k_Png = File.ReadAllBytes(s_File);
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, k_Png.Take(4));
			// Bytes 16 to 23 are the PNG header's width and height, big-endian: 0,0,1,64 is 1 ×
			// 256 + 64 = 320 and 0,0,0,240 is 240, the size asked for.
			Assert.Equal(new byte[] { 0, 0, 1, 64, 0, 0, 0, 240 }, k_Png.Skip(16).Take(8));
			// Display indexes count from 0, so the screen count is one past the last display.
			Assert.Contains("\"errorMessage\":\"Job threw an exception: Monitor not found\"", mk_Jobs.Run("ScreenCaptureJob", "DisplayIndex", Screen.AllScreens.Length.ToString()));
		}

		[Fact]
		public void ModifyConfigJobSetsTheValueAndWritesTheConfiguration()
		{
			Succeeded(mk_Jobs.Run("ModifyConfigJob", "ConfigurationName", "Local", "Path", "Jobs/Note", "Value", "noted"));
			Assert.Equal("noted", mk_Jobs.Client.Find<IConfigurationManager>().GetElement<string>("Local", "Jobs/Note"));
			// Besides the value in memory, the client's Client.Local.config file holds the new
			// element.
			Assert.Contains("<Note>noted</Note>", File.ReadAllText(Path.Combine(mk_Jobs.Client.Data, "Config", "Client.Local.config")));
		}

		[Fact]
		public void MaintenanceScreenJobSwitchesTheMaintenanceModeOnAndOff()
		{
			var k_Blackboard = mk_Jobs.Client.Find<IBlackboardManager>();
			Succeeded(mk_Jobs.Run("MaintenanceScreen", "activation", "1"));
			Assert.True(k_Blackboard.TryGetValue(k_ClassPath<Local.Client.MaintenanceModeIsOn>.FN, out bool b_On) && b_On);
			Succeeded(mk_Jobs.Run("MaintenanceScreen", "activation", "0"));
			Assert.True(k_Blackboard.TryGetValue(k_ClassPath<Local.Client.MaintenanceModeIsOn>.FN, out b_On) && !b_On);
			// Switching the mode off also sends a MaintenanceScreenDeactivated event to the
			// server.
			Assert.Contains("\"event\":\"MaintenanceScreenDeactivated\"", mk_Jobs.Output);
		}

		[Fact]
		public void SetConfigParamSetsTheBlackboardValueOfTheType()
		{
			Succeeded(mk_Jobs.Run("Dralevio.SetConfigParam", "configFile", "CtS.Jobs.Count", "value", "42", "type", "3"));
			Assert.True(mk_Jobs.Client.Find<IBlackboardManager>().TryGetValue("CtS.Jobs.Count", out int i_Value));
			// The value written as text comes back from the blackboard as the int 42.
			Assert.Equal(42, i_Value);
		}

		[Fact]
		public void CommandSendsTheClientsValuesOfTheBlackboardClass()
		{
			mk_Jobs.Client.Find<IBlackboardManager>().SetValue("CtS.Synced.Greeting", "hello");
			Succeeded(mk_Jobs.Run("Command", "ClassName", "Synced"));
			// The key set above appears under its last part, Greeting, in the class the job names.
			Assert.Contains("{\"className\":\"Synced\",\"blackboardId\":null,\"appliedVersion\":null,\"values\":{\"Greeting\":\"hello\"}}", Sent("SynchronizeBlackboard"));
		}

		[Fact]
		public void CheckWMIStatusSendsWhatTheQueryAsksOfThisMachine()
		{
			Succeeded(mk_Jobs.Run("CheckWMIStatus", "QueryString", "SELECT Version, CSName FROM Win32_OperatingSystem"));
			// Version is compared with the kernel release from /proc, as the client answers on
			// Linux.
			Assert.Equal(new Dictionary<string, string> { { "Version", File.ReadAllText("/proc/sys/kernel/osrelease").Trim() }, { "CSName", Environment.MachineName } }, WmiInstance());
		}

		[Fact]
		public void CheckWMIStatusXAsksTheExtensionsForTheDisplayAndTheUpdates()
		{
			Display();
			Succeeded(mk_Jobs.Run("CheckWMIStatusX", "ClassName", "DisplayConfiguration", "PluginName", "DisplayConfiguration", "QueryString", "HorizontalResolution;VerticalResolution;Primary"));
			System.Drawing.Rectangle r_Bounds = Screen.AllScreens[0].Bounds;
			Assert.Equal(new Dictionary<string, string> { { "HorizontalResolution", r_Bounds.Width.ToString() }, { "VerticalResolution", r_Bounds.Height.ToString() }, { "Primary", "True" } }, WmiInstance());
			Succeeded(mk_Jobs.Run("CheckWMIStatusX", "ClassName", "WindowsUpdate", "PluginName", "WindowsUpdate", "QueryString", "UpdateNotificationLevel"));
			// Only the range is checked, since the level depends on the host.
			Assert.InRange(int.Parse(WmiInstance()["UpdateNotificationLevel"]), 1, 4);
		}

		[Fact]
		public void AWmiQueryFiltersByItsConditionsAndWithUpdatedOnlySendsNoDataWhileItIsTheSame()
		{
			// The WHERE condition selects only this test process.
			string s_Query = "SELECT Name, ProcessId FROM Win32_Process WHERE ProcessId = " + Process.GetCurrentProcess().Id;
			Succeeded(mk_Jobs.Run("CheckWMIStatus", "QueryString", s_Query, "UpdatedOnly", "true"));
			Assert.Equal(new Dictionary<string, string> { { "Name", File.ReadAllText("/proc/self/comm").Trim() }, { "ProcessId", Process.GetCurrentProcess().Id.ToString() } }, WmiInstance());
			Succeeded(mk_Jobs.Run("CheckWMIStatus", "QueryString", s_Query, "UpdatedOnly", "true"));
			// Repeating the identical query with UpdatedOnly sends null instances, as nothing
			// changed since the first.
			Assert.EndsWith("\"instances\":null}", Sent("WmiData"));
		}
	}
}
