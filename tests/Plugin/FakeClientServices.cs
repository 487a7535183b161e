using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Dralevio.Longinus.Client.Net.JobSystem;
using Dralevio.Common.LogMessages;
using Dralevio.Common.Net;
using Dralevio.Longinus.Client.Service;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using SiteRemoteDll;
using Xunit;

namespace Tests.Plugin
{
    /// <summary>
    /// The local client's services that the plug-in calls, answered by the test at the plug-in's
    /// configured address: registration data as the test sets it, and the jobs in Jobs until they
    /// are marked received; each call but GetJobs is recorded as a line.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class FakeClientServices : IClientRegistration, IAppTrackerService, IMessageLogService, IJobService, IDisposable
    {
        public static readonly Guid MachineId = Guid.NewGuid();
        public bool Registered = true;
        public readonly List<k_Job> Jobs = new List<k_Job>();
        private readonly BlockingCollection<string> mk_Calls = new BlockingCollection<string>();
        private readonly ServiceHost mk_Host;

        public FakeClientServices()
        {
            string s_Base = ConfigurationManager.OpenExeConfiguration(typeof(SiteRemote).Assembly.Location).AppSettings.Settings["ServiceBaseAddress"].Value;
            mk_Host = new ServiceHost(this, new Uri(new Uri(s_Base), "SrcService/"));
            mk_Host.AddServiceEndpoint(typeof(IClientRegistration), new BasicHttpBinding(), "ClientRegistration");
            mk_Host.AddServiceEndpoint(typeof(IAppTrackerService), new BasicHttpBinding(), "AppTracker");
            mk_Host.AddServiceEndpoint(typeof(IMessageLogService), new BasicHttpBinding(), "MessageLog");
            mk_Host.AddServiceEndpoint(typeof(IJobService), new BasicHttpBinding(), "Job");
            mk_Host.Open();
        }

        public void Dispose() => mk_Host.Close();

        /// <summary>The next call that starts with the prefix, waiting up to 10 s for it.</summary>
        public string Next(string as_Prefix)
        {
            string s_Call;
            do
            {
                Assert.True(mk_Calls.TryTake(out s_Call, 10000), "no call " + as_Prefix);
            }
            while (!s_Call.StartsWith(as_Prefix));
            return s_Call;
        }

        /// <summary>True when no call that starts with the prefix comes within the time.</summary>
        public bool Quiet(string as_Prefix, int ai_Milliseconds)
        {
            Thread.Sleep(ai_Milliseconds);
            return !mk_Calls.Any(s_Call => s_Call.StartsWith(as_Prefix));
        }

        public void GetRegistrationData(out bool ab_IsRegistered, out string as_Servername, out int ai_Port, out int ai_WebservicesPort, out Guid machineGuid, out byte[] registrationToken)
        {
            ab_IsRegistered = Registered;
            as_Servername = "server.example";
            ai_Port = 443;
            ai_WebservicesPort = 8443;
            machineGuid = MachineId;
            registrationToken = new byte[0];
        }

        public void NotifyEvent(string as_AppName, e_SystemActivityEvent ae_Event) => mk_Calls.Add($"NotifyEvent {as_AppName} {ae_Event}");
        public void NotifyConfigurationChanged(string as_AppName, string as_FilePath, string as_SetMethod) => mk_Calls.Add($"NotifyConfigurationChanged {as_AppName} {as_FilePath} '{as_SetMethod}'");
        public void Write(short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters) =>
            mk_Calls.Add($"Write {aw_Type} {ae_Level} {as_Facility} {as_Text}" + string.Concat((ak_Parameters ?? new Dictionary<string, string>()).Select(k => $" {k.Key}={k.Value}")));

        public IEnumerable<k_Job> GetJobs(string as_Prefix)
        {
            lock (Jobs)
                return Jobs.Where(k_Job => k_Job.Method.StartsWith(as_Prefix)).ToList();
        }

        public void MarkAsReceived(IEnumerable<string> ak_Ids)
        {
            lock (Jobs)
                Jobs.RemoveAll(k_Job => ak_Ids.Contains(k_Job.Id));
            mk_Calls.Add("MarkAsReceived " + string.Join(" ", ak_Ids));
        }

        public void SetResponse(k_Response ak_Response) => mk_Calls.Add($"SetResponse {ak_Response.Id} {ak_Response.Error?.Code} {ak_Response.Error?.Message}".Trim());

        public void Register(string as_Username, string as_Password, string as_Servername, int ai_Port, string as_DisplayName, string as_StreetAddress, string as_City, string as_Postalcode, string as_State, string as_Country, string as_Mobile, ClientProductFeatures ae_LicensedFeatures, string as_RegistrationNotes, bool ab_ReplaceIfNameExists) => throw new NotSupportedException();
        public void Unregister(string as_Username, string as_Password) => throw new NotSupportedException();
        public bool RemoveRegistrationData() => throw new NotSupportedException();
        public void SetDialupInfo(k_DialupConnectionInfo ak_Info) => throw new NotSupportedException();
        public void SetDialupInfoAndAutoDial(k_DialupConnectionInfo ak_Info, bool ab_EnableAutodial) => throw new NotSupportedException();
        public bool TryGetDialupInfo(out k_DialupConnectionInfo ak_Info) => throw new NotSupportedException();
        public bool TryGetDialupInfoAndAutoDial(out k_DialupConnectionInfo ak_Info, out bool ab_EnableAutodial) => throw new NotSupportedException();
        public bool IsRegistered(string appName) => throw new NotSupportedException();
        public void NotifyStarted(string as_AppName) => throw new NotSupportedException();
        public void NotifyClosed(string as_AppName) => throw new NotSupportedException();
        public void NotifyCrashed(string as_AppName) => throw new NotSupportedException();
        public void NotifyIdle(string as_AppName) => throw new NotSupportedException();
        public void NotiryIdleResumed(string as_AppName) => throw new NotSupportedException();
        public void NotifyConfiguredFeaturesChanged(string as_AppName, ClientProductFeatures ae_ConfiguredFeatures) => throw new NotSupportedException();
        public void NotifyConfiguredFeaturesRemoved(string as_AppName) => throw new NotSupportedException();
        public DateTime? GetRunningStateStamp(string appName) => throw new NotSupportedException();
        public void NotifyRunningState(string appName) => throw new NotSupportedException();
        public void RemoveRunningState(string appName) => throw new NotSupportedException();
        public void NotifyConfigurationRemoved(string as_AppName) => throw new NotSupportedException();
        public void Error(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters) => throw new NotSupportedException();
        public void Notification(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters) => throw new NotSupportedException();
        public void Warning(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters) => throw new NotSupportedException();
        public void WriteWithDateTime(short aw_Type, DateTime ar_CreatedUtc, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters) => throw new NotSupportedException();
    }
}
