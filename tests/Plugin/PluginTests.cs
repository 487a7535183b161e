using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Dralevio.Longinus.Client.Service;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using KioskHost;
using PluginBaseLib;
using SiteRemoteDll;
using SiteRemoteDll.ServiceClient;
using Tests.Cct900;
using Xunit;

namespace Tests.Plugin
{
    /// <summary>
    /// The plug-in as the host calls it, with the host's runtime stand-in. These tests use the
    /// plug-in's service address, so they run one after another.
    /// </summary>
    [Collection("Plugin services")]
    public class PluginTests : IDisposable
    {
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "kiosk-" + Guid.NewGuid().ToString("N"));
        private readonly k_Runtime mk_Runtime;
        private readonly SiteRemote mk_SiteRemote = new SiteRemote();
        private readonly IPluginBase mk_Plugin;

        public PluginTests()
        {
            Directory.CreateDirectory(ms_Dir);
            mk_Runtime = new k_Runtime(ms_Dir);
            mk_Plugin = mk_SiteRemote;
        }

        public void Dispose() => Directory.Delete(ms_Dir, true);

        [Fact]
        public void InitializeGivesUpAfterAboutTwoMinutesWhenNoServiceAnswersAndTheHostsCallsStillWork()
        {
            VirtualDisplay.Ensure();
            Stopwatch k_Watch = Stopwatch.StartNew();
            mk_Plugin.Initialize(ms_Dir, mk_Runtime, 1033);

            Assert.InRange(k_Watch.Elapsed.TotalSeconds, 599 * 0.2, 300);
            Assert.False(mk_SiteRemote.IsServiceAvailable);
            Assert.False(mk_SiteRemote.IsRegistered);
            Assert.Equal("", mk_SiteRemote.UserServiceUrl);
            mk_Plugin.Run();
            object k_Parameters = null;
            mk_Runtime.Log.Write(0, 40, "Test", "error", ref k_Parameters);
            mk_Runtime.Saver.Begin();
            mk_Plugin.Stop();
            mk_Plugin.Uninitialize();
        }

        [Fact]
        public void ServiceClientReachesItsServiceUnderTheConfiguredAddressOnceItAnswersAndAfterDispose()
        {
            using (var k_Client = new k_ServiceClientBase<IAppTrackerService>())
            {
                Assert.ThrowsAny<CommunicationException>(() => k_Client.Face.NotifyEvent("App", e_SystemActivityEvent.AppStarted));
                using (var k_Services = new FakeClientServices())
                {
                    Assert.True(k_Client.EnsureValid());
                    k_Client.Face.NotifyEvent("App", e_SystemActivityEvent.AppStarted);
                    Assert.Equal("NotifyEvent App " + e_SystemActivityEvent.AppStarted, k_Services.Next("NotifyEvent"));
                    k_Client.Dispose();
                    k_Client.Face.NotifyEvent("App", e_SystemActivityEvent.AppClosed);
                    Assert.Equal("NotifyEvent App " + e_SystemActivityEvent.AppClosed, k_Services.Next("NotifyEvent"));
                }
            }
        }

        [Fact]
        public void RegisteredPluginWritesTheHostsErrorsWithTheirTypeLevelAndParametersToTheMessageLog()
        {
            using (var k_Services = new FakeClientServices())
            {
                mk_Plugin.Initialize(ms_Dir, mk_Runtime, 1033);
                Assert.True(mk_SiteRemote.IsRegistered);
                Assert.Equal("server.example:8443", mk_SiteRemote.UserServiceUrl);
                Assert.Equal(FakeClientServices.MachineId.ToString(), mk_SiteRemote.MachineGuid);

                object k_Parameters = new k_ScriptObject(new Dictionary<string, string> { { "Drive", "C:" }, { "Free", "0" } });
                mk_Runtime.Log.Write(7, 30, "Disk", "low", ref k_Parameters);
                mk_Runtime.Log.Write(7, 40, "Disk", "full", ref k_Parameters);
                Assert.Equal("Write 7 Error Disk full Drive=C: Free=0", k_Services.Next("Write"));
                mk_Plugin.Uninitialize();
                mk_Runtime.Log.Write(7, 40, "Disk", "full", ref k_Parameters);
                Assert.True(k_Services.Quiet("Write", 1000));
            }
        }

        [Fact]
        public void RegisteredPluginAnswersTheKiosksJobsFromRunUntilStop()
        {
            using (var k_Services = new FakeClientServices())
            {
                k_Services.Jobs.Add(new k_Job { Id = "1", Method = "test" });
                k_Services.Jobs.Add(new k_Job { Id = "2", Method = "start" });
                mk_Plugin.Initialize(ms_Dir, mk_Runtime, 1033);
                mk_Plugin.Run();
                Assert.Equal("MarkAsReceived 1 2", k_Services.Next("MarkAsReceived"));
                Assert.Equal("SetResponse 1", k_Services.Next("SetResponse"));
                Assert.Equal("SetResponse 2 -2147024809 Unknown method: start", k_Services.Next("SetResponse"));

                mk_Plugin.Stop();
                lock (k_Services.Jobs)
                    k_Services.Jobs.Add(new k_Job { Id = "3", Method = "test" });
                Assert.True(k_Services.Quiet("MarkAsReceived", 3000));
                mk_Plugin.Uninitialize();
            }
        }
    }
}
