/*
 * Component that builds client jobs by name and owns the services those jobs need. Initialize
 * resolves the services from the locator, creates the VNC repeater session, and, if a proxy job
 * creator exists, registers this component with it and then has the job manager load jobs.
 * SupportedJobs and the switch in Create must list the same names: IsSupported checks only the
 * array, and Create returns null for any name it has no case for. Dispose unregisters from the
 * proxy and disposes the VNC session.
 */
using System;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration.Manager;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common.Blackboard;
using static Dralevio.Longinus.Common.Blackboard.Local.VNC.Unwebsockify;
using static Dralevio.Longinus.Common.Blackboard.StC.VNC.Repeater;
using Dralevio.Longinus.Common.JobSystem;
using SiteKiosk.Remote.Client;
using Dralevio.Framework.Net;

namespace Dralevio.Longinus.Client.Jobs
{
    public class ClientJobsCreatorComponent : IComponent, IClientJobCreator
    {
        private static readonly ILogger sm_Logger = LoggerFactory.Default.Create(nameof(ClientJobsCreatorComponent));

        private IMaintenanceScreenJobController m_ScreenController;
        private IProcessHelper m_ProcessHelper;
        private IOsHelper m_OsHelper;
        private ITerminalSessionHelper m_TerminalSessionHelper;
        private IProxyClientJobCreator m_ProxyCreator;
        /// <summary>
        /// This may stay null because it is resolved with TryFind. It is passed as is to
        /// k_ModifyConfigClientJob.
        /// </summary>
        private IEventBroker m_Broker;
        private IAppTracker m_AppTracker;
        private IEnvironmentDescription m_Environment;
        private IConfigurationManager m_ConfigManager;
        private IBlackboardManager m_Blackboard;
        private IJobPool m_JobPool;
        private WebDavConfig m_WebDavConfig;
        private VncSession m_VncRepeater;
        private ILogManager m_LogMgr;

        public ClientJobsCreatorComponent()
        {
        }

        public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
        {
            m_Environment = ak_SvLocator.FindThrow<IEnvironmentDescription>();
            m_ConfigManager = ak_SvLocator.FindThrow<IConfigurationManager>();
            // This is the only optional lookup before the proxy. All the others use FindThrow.
            ak_SvLocator.TryFind(out m_Broker);
            m_JobPool = ak_SvLocator.FindThrow<IJobPool>();
            m_AppTracker = ak_SvLocator.FindThrow<IAppTracker>();
            m_WebDavConfig = ak_SvLocator.FindThrow<WebDavConfig>();
            m_Blackboard = ak_SvLocator.FindThrow<IBlackboardManager>();
            m_ScreenController = ak_SvLocator.FindThrow<IMaintenanceScreenJobController>();
            m_ProcessHelper = ak_SvLocator.FindThrow<IProcessHelper>();
            m_OsHelper = ak_SvLocator.FindThrow<IOsHelper>();
            m_TerminalSessionHelper = ak_SvLocator.FindThrow<ITerminalSessionHelper>();
            m_LogMgr = ak_SvLocator.FindThrow<ILogManager>();
            // The results of these two lookups are discarded; they only make sure the services are
            // present.
            ak_SvLocator.FindThrow<IClient>();
            ak_SvLocator.FindThrow<ClientStorageBase<IClientCommand>>();
            // This runs before the proxy registration, so the repeater exists before any job can
            // be created.
            m_VncRepeater = CreateVncRepeater(ak_SvLocator, m_Blackboard);

            if (ak_SvLocator.TryFind(out m_ProxyCreator))
            {
                m_ProxyCreator.AddJobCreator(this);
                // Jobs are loaded only after this creator has been added to the proxy. Without a
                // proxy component, no jobs are loaded at boot.
                ak_SvLocator.FindThrow<IClientJobManager>().LoadJobs();
                return;
            }

            sm_Logger.Warn("No valid proxy component present. Will not load any client job at boot time!");
        }

        /// <summary>
        /// This component exposes no services through the locator.
        /// </summary>
        public object FindService(Type type)
        {
            return null;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            if (m_ProxyCreator != null)
            {
                m_ProxyCreator.RemoveJobCreator(this);
                m_ProxyCreator = null;
            }

            // This blocks until the asynchronous disposal of the VNC session finishes.
            m_VncRepeater?.DisposeAsync().GetAwaiter().GetResult();
            m_Broker = null;
            m_Environment = null;
        }

        /// <summary>
        /// A new array is built on each access.
        /// </summary>
        public string[] SupportedJobs => new[]
        {
            k_DirectoryInfoClientJob.JobName,
            k_DiskInfoClientJob.JobName,
            k_ComponentInfoClientJob.JobName,
            k_MachineInfoClientJob.JobName,
            FileActionClientJob.JobName,
            k_WindowsClientJob.JobName,
            k_ScriptClientJob.JobName,
            FileDownloadFromServerClientJob.JobName,
            k_RunClientJob.JobName,
            k_ScreenCaptureClientJob.JobName,
            k_ModifyConfigClientJob.JobName,
            k_UrlDownloadClientJob.JobName,
            MaintenanceScreenClientJob.JobName,
            WebDavSyncJob.JobTypeName,
            WebDavUploadJob.JobName,
            SleepClientJob.JobName,
            RelayStartClientJob.JobName,
            DeleteAllMachineLogsClientJob.JobName,
        };

        /// <summary>
        /// Each job gets only the dependencies its constructor takes. RelayStartClientJob instances
        /// all share the single VNC session created in Initialize.
        /// </summary>
        public IClientJob Create(string jobName)
        {
            switch (jobName)
            {
                case k_DirectoryInfoClientJob.JobName:
                    return new k_DirectoryInfoClientJob(m_Environment);
                case k_DiskInfoClientJob.JobName:
                    return new k_DiskInfoClientJob();
                case k_ComponentInfoClientJob.JobName:
                    return new k_ComponentInfoClientJob(m_Environment);
                case k_MachineInfoClientJob.JobName:
                    return new k_MachineInfoClientJob(m_Environment, m_AppTracker, m_Blackboard);
                case FileActionClientJob.JobName:
                    return new FileActionClientJob(m_Environment);
                case k_WindowsClientJob.JobName:
                    return new k_WindowsClientJob(m_JobPool, m_OsHelper, m_TerminalSessionHelper);
                case k_ScriptClientJob.JobName:
                    return new k_ScriptClientJob(m_JobPool);
                case FileDownloadFromServerClientJob.JobName:
                    return new FileDownloadFromServerClientJob(m_Environment);
                case k_RunClientJob.JobName:
                    return new k_RunClientJob(m_Environment, m_ProcessHelper);
                case k_ScreenCaptureClientJob.JobName:
                    return new k_ScreenCaptureClientJob(m_Environment);
                case k_ModifyConfigClientJob.JobName:
                    return new k_ModifyConfigClientJob(m_ConfigManager, m_Broker);
                case k_UrlDownloadClientJob.JobName:
                    return new k_UrlDownloadClientJob(m_Environment);
                case MaintenanceScreenClientJob.JobName:
                    return new MaintenanceScreenClientJob(m_ScreenController);
                case WebDavSyncJob.JobTypeName:
                    return new WebDavSyncJob(m_Environment, m_WebDavConfig);
                case WebDavUploadJob.JobName:
                    return new WebDavUploadJob(m_Environment, m_WebDavConfig);
                case SleepClientJob.JobName:
                    return new SleepClientJob();
                case RelayStartClientJob.JobName:
                    return new RelayStartClientJob(m_VncRepeater);
                case DeleteAllMachineLogsClientJob.JobName:
                    return new DeleteAllMachineLogsClientJob(m_LogMgr);
            }

            sm_Logger.Info("Unknown job '{jobName}'!", jobName);
            return null;
        }

        /// <summary>
        /// This is a case-sensitive linear scan over a freshly built SupportedJobs array.
        /// </summary>
        public bool IsSupported(string as_Name)
        {
            foreach (var jobName in SupportedJobs)
            {
                if (jobName == as_Name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This reads the server registration data and delegates to the overload below.
        /// </summary>
        private static VncSession CreateVncRepeater(IServiceLocator sl, IBlackboardManager blackboardManager)
        {
            var registrationData = sl.FindThrow<IClientRegistration>().GetRegistrationData();
            return CreateVncRepeater(registrationData, blackboardManager);
        }

        /// <summary>
        /// The TCP listener port is kept in the blackboard together with its creation date. It is
        /// rewritten with the newly found port when no entry exists, the stored port differs, or
        /// the entry is older than 120 days. For example, a stored 5601 against a nextPort of 5600
        /// is replaced with 5600. Either way, the session is always built with nextPort.
        /// </summary>
        private static VncSession CreateVncRepeater(ServerInfo serverInfo, IBlackboardManager blackboardManager)
        {
            var host = serverInfo.ServerHostOrIpAddress;
            var webServicesPort = serverInfo.WebServicesPort;
            var validateServerCertificate = serverInfo.ValidateServerCertificate;
            var found = blackboardManager.TryGetItem<int>(k_ClassPath<TcpListenerPort>.FN, out var port, out var creationDate);
            // A port is looked up on every call, even when a stored value exists.
            var nextPort = PortHelper.GetNextUnusedTcpPort(5600, 100);
            if (!found || nextPort != port || (DateTime.UtcNow - creationDate).TotalDays > 120)
            {
                port = nextPort;
                sm_Logger.Debug($"Saving new Tcp listener Port '{k_ClassPath<TcpListenerPort>.FN}:{port}' in blackboard!");
                blackboardManager.SetValue(k_ClassPath<TcpListenerPort>.FN, port);
            }

            var endpoint = GetRepeaterServerUri(host, webServicesPort, blackboardManager);
            return new VncSession(port, endpoint, validateServerCertificate);
        }

        private static Uri GetRepeaterServerUri(string serverHost, int webServicesPort, IBlackboardManager blackboardManager)
        {
            if (blackboardManager.TryGetItem<string>(k_ClassPath<ServerWsEndpoint>.FN, out var overridenEndpointString, out _) && !string.IsNullOrEmpty(overridenEndpointString))
            {
                // An override that is not a valid absolute URI makes the Uri constructor throw.
                return new Uri(overridenEndpointString);
            }

            return new Uri($"wss://{serverHost}:{webServicesPort}");
        }
    }
}
