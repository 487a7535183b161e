using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using KioskHost;
using PluginBaseLib;
using ServerStandIn;
using SiteRemoteDll;
using Tests.Apps;
using Tests.Cct900;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Plugin
{
    /// <summary>
    /// The plug-in as the host calls it, with the host's runtime stand-in. The client's services
    /// are served at the plug-in's setting ServiceBaseAddress, so the tests that use it run one after
    /// another (this collection).
    /// </summary>
    [Collection("Plugin services")]
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Set once, when PluginTests is first used; RegisteredClient's parameterless constructor
        /// also reads it, so both classes serve at the same address.
        /// </summary>
        internal static readonly string ServiceBaseAddress = FreeServiceBaseAddress();
        /// <summary>
        /// A new folder for each test instance, deleted with its contents in Dispose.
        /// </summary>
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "kiosk-" + Guid.NewGuid().ToString("N"));
        private readonly k_Runtime mk_Runtime;
        private readonly SiteRemote mk_SiteRemote = new SiteRemote();
        private readonly IPluginBase mk_Plugin;

        public PluginTests()
        {
            Directory.CreateDirectory(ms_Dir);
            mk_Runtime = new k_Runtime(ms_Dir);
            // Calls go through IPluginBase as a host's would, while mk_SiteRemote is used to read
            // the plug-in's own properties.
            mk_Plugin = mk_SiteRemote;
        }

        public void Dispose() => Directory.Delete(ms_Dir, true);

        /// <summary>
        /// An address on a free port, written to the plug-in's settings (SiteRemoteDll.dll.config
        /// beside it) before the plug-in first reads them.
        /// </summary>
        private static string FreeServiceBaseAddress()
        {
            string s_Address = "http://127.0.0.1:" + WebExpress.WebApplicationTests.FreePort() + "/";
            // OpenExeConfiguration on the assembly's path opens the config file beside that
            // assembly. The ServiceBaseAddress key must already be in that file, because the
            // indexer gives null for a missing key.
            Configuration k_Settings = ConfigurationManager.OpenExeConfiguration(typeof(SiteRemote).Assembly.Location);
            k_Settings.AppSettings.Settings["ServiceBaseAddress"].Value = s_Address;
            k_Settings.Save();
            return s_Address;
        }

        [Fact]
        public void InitializeGivesUpAfterAboutTwoMinutesWhenNoServiceAnswersAndTheHostsCallsStillWork()
        {
            VirtualDisplay.Ensure();
            Stopwatch k_Watch = Stopwatch.StartNew();
            // No AppsClient is running, so nothing answers at ServiceBaseAddress, and Initialize
            // blocks until it gives up.
            mk_Plugin.Initialize(ms_Dir, mk_Runtime, 1033);

            // The range runs from 599 * 0.2 = 119.8 seconds up to 300 seconds, which accepts about
            // two minutes of waiting.
            Assert.InRange(k_Watch.Elapsed.TotalSeconds, 599 * 0.2, 300);
            Assert.False(mk_SiteRemote.IsServiceAvailable);
            Assert.False(mk_SiteRemote.IsRegistered);
            // With no service, UserServiceUrl is the empty string.
            Assert.Equal("", mk_SiteRemote.UserServiceUrl);
            // Run, a log write, the start of the screensaver, Stop and Uninitialize must all still
            // return after the failed Initialize.
            mk_Plugin.Run();
            object k_Parameters = null;
            // The arguments are type 0, level 40, facility Test and text error; the parameters
            // object is passed by ref.
            mk_Runtime.Log.Write(0, 40, "Test", "error", ref k_Parameters);
            mk_Runtime.Saver.Begin();
            mk_Plugin.Stop();
            mk_Plugin.Uninitialize();
        }

        [Fact]
        public void InitializeWaitsForTheClientsServicesAndAMachineNotRegisteredReportsNothing()
        {
            VirtualDisplay.Ensure();
            // Initialize runs on a task, so the test can see that it is still blocked after a
            // second, before any service exists.
            Task k_Initialize = Task.Run(() => mk_Plugin.Initialize(ms_Dir, mk_Runtime, 1033));
            Thread.Sleep(1000);
            Assert.False(k_Initialize.IsCompleted);
            // Starting the AppsClient at ServiceBaseAddress brings up the services Initialize
            // waits for, so Initialize must then finish within 30 seconds.
            using (var k_Client = new AppsClient(as_ServiceBaseAddress: ServiceBaseAddress))
            {
                Assert.True(k_Initialize.Wait(TimeSpan.FromSeconds(30)));
                Assert.True(mk_SiteRemote.IsServiceAvailable);
                // No login file is written in this test, so the plug-in sees an unregistered
                // machine.
                Assert.False(mk_SiteRemote.IsRegistered);
                mk_Plugin.Run();
                object k_Parameters = null;
                mk_Runtime.Log.Write(0, 40, "Test", "error", ref k_Parameters);
                mk_Plugin.Stop();
                mk_Plugin.Uninitialize();
                // Nothing from the plug-in may reach the client's log: no message with facility
                // Test, and no text mentioning SiteKiosk.
                Assert.DoesNotContain(k_Client.Messages(), m => m.Facility == "Test" || m.Text.Contains("SiteKiosk"));
            }
        }
    }

    /// <summary>
    /// The launcher's client with its services, registered with the server stand-in, and a kiosk
    /// installed for it (KioskPath); the internal constructor takes the main configuration and the
    /// services' address (none if null).
    /// </summary>
    public sealed class RegisteredClient : IDisposable
    {
        private readonly StringWriter mk_Output = new StringWriter();
        public readonly StandInServer Server;
        public readonly AppsClient Client;
        /// <summary>
        /// Set by the AppsClient setup callback to the folder that KioskTests.InstallKiosk returns;
        /// RegisteredClientTests uses it as the plug-in's folder.
        /// </summary>
        public string Kiosk;

        /// <summary>
        /// The default fixture has no main configuration and serves at
        /// PluginTests.ServiceBaseAddress.
        /// </summary>
        public RegisteredClient() : this(null, PluginTests.ServiceBaseAddress)
        {
        }

        internal RegisteredClient(Func<AppsClient, XElement> ak_MainConfig, string as_ServiceBaseAddress)
        {
            // Port 0 and a json path under the temp folder that is unique to this fixture.
            Server = new StandInServer(0, mk_Output, Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N") + ".json"));
            Server.Start();
            Client = new AppsClient(ak_MainConfig, l => Kiosk = KioskTests.InstallKiosk(l), null, as_ServiceBaseAddress);
            // Writing login.json here, with no displayName, registers the client; the constructor
            // returns only once the server has logged a login of machine 1.
            File.WriteAllText(Path.Combine(Client.Data, "Registration", "login.json"), "{\"serverName\":\"127.0.0.1\",\"port\":" + Server.Port + "}");
            WaitFor(() => Lines("Login: machine 1").Any(), "the registration", 40);
        }

        public string[] Lines(string as_Holds, string as_AlsoHolds = "")
        {
            // A line is kept when it holds both texts; the default empty second text matches every
            // line.
            lock (mk_Output)
                return mk_Output.ToString().Split('\n').Where(l => l.Contains(as_Holds) && l.Contains(as_AlsoHolds)).ToArray();
        }

        /// <summary>Waits for the session event of the source at the server.</summary>
        public void WaitForSessionEvent(string as_Source, e_SystemActivityEvent ae_Event) =>
            WaitFor(() => Lines("SessionEvent", "\"source\":\"" + as_Source.Replace("\\", "\\\\") + "\",\"event\":\"" + ae_Event + "\"").Any(), ae_Event + " of " + as_Source);

        public void Dispose()
        {
            Client.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>The plug-in as the host calls it, reporting to the registered client's services.</summary>
    [Collection("Plugin services")]
    public class RegisteredClientTests : IClassFixture<RegisteredClient>, IDisposable
    {
        private readonly RegisteredClient mk_Client;
        private readonly k_Runtime mk_Runtime;
        private readonly SiteRemote mk_SiteRemote = new SiteRemote();
        private readonly IPluginBase mk_Plugin;

        /// <summary>
        /// xUnit shares one RegisteredClient across the tests of this class, but runs this
        /// constructor before each test. So each test initializes a new SiteRemote on the same
        /// kiosk folder, and Dispose uninitializes it.
        /// </summary>
        public RegisteredClientTests(RegisteredClient ak_Client)
        {
            mk_Client = ak_Client;
            mk_Runtime = new k_Runtime(ak_Client.Kiosk);
            mk_Plugin = mk_SiteRemote;
            mk_Plugin.Initialize(ak_Client.Kiosk, mk_Runtime, 1033);
        }

        public void Dispose() => mk_Plugin.Uninitialize();

        [Fact]
        public void TheHostSeesTheRegistrationAndTheKiosksSessionReachesTheServer()
        {
            // Initialize against the registered client reports registration, gives the server's
            // host and port as UserServiceUrl, and has a MachineGuid matching the one the server
            // logged for machine 1.
            Assert.True(mk_SiteRemote.IsRegistered);
            Assert.Equal("127.0.0.1:" + mk_Client.Server.Port, mk_SiteRemote.UserServiceUrl);
            Assert.Contains(" guid " + mk_SiteRemote.MachineGuid, mk_Client.Lines("registered machine 1")[0]);

            // Run opens a SiteKiosk session and Stop closes it; each reaches the server as a
            // session event.
            mk_Plugin.Run();
            mk_Client.WaitForSessionEvent("SiteKiosk", e_SystemActivityEvent.e_SK_SessionOpen);
            mk_Plugin.Stop();
            mk_Client.WaitForSessionEvent("SiteKiosk", e_SystemActivityEvent.e_SK_SessionClose);
        }

        [Fact]
        public void TheKiosksErrorsGoToTheClientsLogAndItsScreensaverToTheServer()
        {
            // The parameters are a k_ScriptObject carrying Drive and Free, and Drive must come
            // through as a parameter of the logged message.
            object k_Parameters = new k_ScriptObject(new Dictionary<string, string> { { "Drive", "C:" }, { "Free", "0" } });
            // The arguments are type, level, facility and text. Level 30 stays out of the client's
            // log, while level 40 arrives as Error with type 7, text full and Drive C:.
            mk_Runtime.Log.Write(7, 30, "Disk", "low", ref k_Parameters);
            mk_Runtime.Log.Write(7, 40, "Disk", "full", ref k_Parameters);
            ILogMessage k_Message = null;
            WaitFor(() => (k_Message = mk_Client.Client.Messages().FirstOrDefault(m => m.Facility == "Disk")) != null, "the error in the log");
            Assert.Equal(("full", e_LogLevel.Error, (short)7, "C:"), (k_Message.Text, k_Message.Level, k_Message.Type, k_Message.Parameters["Drive"]));
            Assert.DoesNotContain(mk_Client.Client.Messages(), m => m.Text == "low");
            // Level 50 also maps to Error.
            mk_Runtime.Log.Write(9, 50, "Fault", "severe", ref k_Parameters);
            WaitFor(() => (k_Message = mk_Client.Client.Messages().FirstOrDefault(m => m.Facility == "Fault")) != null, "the level-50 error in the log");
            Assert.Equal(e_LogLevel.Error, k_Message.Level);

            string s_User = Environment.UserDomainName + "\\" + Environment.UserName;
            mk_Runtime.Saver.Begin();
            mk_Client.WaitForSessionEvent(s_User, e_SystemActivityEvent.e_ScreenSaverBegin);
            mk_Runtime.Saver.End();
            mk_Client.WaitForSessionEvent(s_User, e_SystemActivityEvent.e_ScreenSaverEnd);
        }

        [Fact]
        public void TheKiosksJobsAreRunByItsScriptEngineFromRunUntilStopAndAnswered()
        {
            // The client's job pool, whose jobs the plug-in's script engine answers between Run
            // and Stop.
            IJobPool k_Pool = mk_Client.Client.Find<IJobPool>();
            mk_Plugin.Run();
            // The server's EnforceSiteKioskSettings job reaches the kiosk through the pool. The
            // kiosk's answer names 2 settings and the kiosk.json in the kiosk folder.
            string s_Idx = mk_Client.Server.SendJob("EnforceSiteKioskSettings", new Dictionary<string, string> { { "Method", "Test" }, { "JobType", "client" } });
            Assert.Equal("running with 2 settings of " + Path.Combine(mk_Client.Kiosk, "kiosk.json"), Answer(k_Pool, s_Idx).Result);
            // A Run command for that job then brings a Finished result with result 0 to the
            // console.
            mk_Client.Server.SendJob("JobControl", new Dictionary<string, string> { { "job-idx", s_Idx }, { "command", "Run" } });
            WaitFor(() => mk_Client.Lines("JobResult (to console): {\"jobIdx\":\"" + s_Idx + "\"", "\"state\":\"Finished\",\"result\":\"0\"").Any(), "the job's result");

            // This job is added straight to the pool; a script that throws answers with the
            // error's message.
            Add(k_Pool, "script", "script", new Dictionary<string, string> { { "ScriptLanguage", "JavaScript" }, { "Script", "throw new Error('no page')" } });
            Assert.Equal("no page", Answer(k_Pool, "script").Error.Message);
            // ExecuteAt 3661.5 is answered as 01:01:01 UTC, which is 3661 seconds, or one hour,
            // one minute and one second, with the fraction not shown.
            Add(k_Pool, "windows", "WindowsCmd", new Dictionary<string, string> { { "WindowsCmd", "Logoff" }, { "ExecuteAt", "3661.5" } });
            Assert.Equal("Logoff at 01:01:01 UTC", Answer(k_Pool, "windows").Result);
            // A method the engine does not know is answered with "is not defined".
            Add(k_Pool, "unknown", "no_such_method", null);
            Assert.Equal("no_such_method is not defined", Answer(k_Pool, "unknown").Error.Message);

            // After Stop, a job added to the pool is still in the pool three seconds later, so the
            // test removes it itself.
            mk_Plugin.Stop();
            Add(k_Pool, "late", "test", null);
            Thread.Sleep(3000);
            Assert.Contains(k_Pool.GetJobs(""), j => j.Id == "late");
            k_Pool.RemoveJob("late");
        }

        /// <summary>
        /// Each job gets a TimeoutDateUtc one minute ahead, and AddJobInfo is passed a TimeSpan of
        /// two minutes.
        /// </summary>
        private static void Add(IJobPool ak_Pool, string as_Id, string as_Method, Dictionary<string, string> ak_Params) =>
            ak_Pool.AddJobInfo(new k_JobInfo { Job = new k_Job { Id = as_Id, Method = as_Method, Params = ak_Params }, TimeoutDateUtc = DateTime.UtcNow.AddMinutes(1) }, TimeSpan.FromMinutes(2));

        private static k_Response Answer(IJobPool ak_Pool, string as_Id)
        {
            // Polls until the pool holds a response for the id, then reads it again to return it.
            WaitFor(() => ak_Pool.GetResponse(as_Id) != null, "the kiosk's answer to " + as_Id);
            return ak_Pool.GetResponse(as_Id);
        }
    }
}
