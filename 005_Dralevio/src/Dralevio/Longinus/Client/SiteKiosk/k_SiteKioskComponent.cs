/*
 * Connects SiteKiosk to the client. Initialize looks up shared services and stays passive unless a
 * SiteKiosk install directory is found. When one is found, it registers the SiteKiosk application
 * with the app tracker and ties the second config file to the configuration manager. It then
 * pushes that file's text and the configured features to the tracker, and starts a log-file
 * watchdog and a geolocation tracker. It also acts as job creator for EnforceSiteKioskSettings,
 * and handles that job's pool responses by deleting the matching client job and removing the pool
 * entry. Configuration text reported back by the tracker is parsed into configured features by the
 * event handler, and Dispose undoes the registrations Initialize made.
 */
namespace Dralevio.Longinus.Client.SiteKiosk
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Common.Components;
    using Diagnostic;
    using Framework;
    using Framework.Serialization;
    using global::SiteKiosk.Remote.Client;
    using global::SiteKiosk.Remote.Client.SiteKiosk;
    using Microsoft;
    using Net;
    using JobSystem;
    using Dralevio.Collections.SpecializedT;
    using Dralevio.Common;
    using Dralevio.Common.Components;
    using Dralevio.Common.FileSystem;
    using Dralevio.Configuration;
    using Dralevio.Configuration.ConfigFile;
    using Dralevio.Configuration.Manager;
    using Dralevio.Framework.Diagnostic;
    using Dralevio.Longinus.Common.JobSystem;
    using Dralevio.Prism.Common;
    using Retry;
    using Common;



    /// <summary>
    /// Holds the services found in Initialize as fields; Dispose clears most of them, so the
    /// members that use them are meant to run between those two calls.
    /// </summary>
    public class k_SiteKioskComponent : Dralevio.Common.Components.IComponent, IClientJobCreator
    {
        private static readonly ILogger log = LoggerFactory.Default.Create( nameof(k_SiteKioskComponent) );

        private IProxyClientJobCreator proxyClientJobCreator;
        private IAppTracker appTracker;
        private IScheduler scheduler;
        private IEnvironmentDescription environmentDescription;
        private IJobPool jobPool;
        private IClientJobManager clientJobManager;
        private IConfigFileManager configurationManager;
        private IBlackboardManager blackboardManager;
        /// <summary>
        /// Set only after the private Initialize has added the SiteKiosk configuration to the
        /// configuration manager, so Dispose removes it only in that case; it stays false when
        /// SiteKiosk is not installed.
        /// </summary>
        private bool configurationManagerConfigured;
        /// <summary>
        /// Created by SetupConfiguration and disposed in Dispose; it stays null while SiteKiosk is
        /// inactive.
        /// </summary>
        private GeolocationTracker geolocationTracker;
        private ILogManager logManager;
        private ILocalSettings localSettings;
        private Dralevio.Common.Components.IServiceLocator serviceLocator;
        /// <summary>
        /// Created and started by the private Initialize, and null when no SiteKiosk install
        /// directory was found.
        /// </summary>
        private LogFileWatchdog logFileWatchdog;


        public void Initialize( Dralevio.Common.Components.IServiceLocator svLocator, object arguments )
        {
            Requires.NotNull( svLocator, nameof(svLocator) );

             // Kept because SetupConfiguration later looks up IGeoCoordinateWatcher through it.
             serviceLocator = svLocator;

            //find other services
            appTracker = svLocator.FindThrow<IAppTracker>();
            jobPool = svLocator.FindThrow<IJobPool>();
            clientJobManager = svLocator.FindThrow<IClientJobManager>();
            configurationManager = svLocator.FindThrow<IConfigFileManager>();
            scheduler = svLocator.FindThrow<IScheduler>();
            environmentDescription = svLocator.FindThrow<IEnvironmentDescription>();
            blackboardManager = svLocator.FindThrow<IBlackboardManager>();
            logManager = svLocator.FindThrow<ILogManager>();
            localSettings = svLocator.FindThrow<ILocalSettings>();

            // Subscribing before the private Initialize runs means a configuration notification
            // raised from WriteConfiguration during setup can already reach
            // AppTracker_ApplicationConfigurationChanged.
            appTracker.ApplicationConfigurationChanged += AppTracker_ApplicationConfigurationChanged;

            // The private overload returns false when no install directory is found. The component
            // then sets up no geolocation tracker, job creator or response handler, though the
            // configuration-changed subscription stays until Dispose.
            if ( !Initialize(
                    svLocator.FindThrow<ISessionInformation>(),
                    svLocator.FindThrow<IMessageLogWithTime>() ) )
            {
                log.Info("SiteKiosk not active");
                return;
            }

            SetupConfiguration();
            configurationManagerConfigured = true;

            // A missing proxy creator is only logged; jobs then cannot be created through it, but
            // pool responses are still handled.
            if ( svLocator.TryFind( out proxyClientJobCreator ) )
            {
                proxyClientJobCreator.AddJobCreator( this );
            }
            else
            {
                log.Warn("Registration as job creator not possible. Proxy client job creator was not found");
            }

            // Pool responses for EnforceSiteKioskSettings jobs are routed to
            // OnEnforceSiteKioskSettings; Dispose unregisters the same delegate.
            jobPool.RegisterResponseHandler(nameof(SystemJobs.EnforceSiteKioskSettings), OnEnforceSiteKioskSettings );
        }


        /// <summary>
        /// This component offers no services through the locator and always answers null.
        /// </summary>
        public object FindService( Type ak_Type)
        {
            return null;
        }

        public void Dispose()
        {
            appTracker.ApplicationConfigurationChanged -= AppTracker_ApplicationConfigurationChanged;

            if ( proxyClientJobCreator != null )
            {
                proxyClientJobCreator.RemoveJobCreator(this);
                proxyClientJobCreator = null;
            }

            if ( jobPool != null )
            {
                jobPool.UnregisterResponseHandler( OnEnforceSiteKioskSettings );
                jobPool = null;
            }

            // Removes the configuration only when Initialize added it, using the same key it was
            // registered under.
            if ( configurationManagerConfigured )
            {
                configurationManager?.RemoveConfiguration( nameof(SystemJobs.EnforceSiteKioskSettings) );
            }

            Framework.DisposableExtensions.SafeDispose( geolocationTracker );
            Framework.DisposableExtensions.SafeDispose( logFileWatchdog );

            configurationManager = null;
            appTracker = null;
            scheduler = null;
            environmentDescription = null;
            geolocationTracker = null;
            log.Info("Disposed");
        }


        /// <summary>
        /// Allocates a new one-element array on each read.
        /// </summary>
        public string[] SupportedJobs => new [] { nameof(SystemJobs.EnforceSiteKioskSettings) };

        /// <summary>
        /// Returns a SessionJob sharing this component's job pool for the one supported name, and
        /// null for any other name.
        /// </summary>
        public IClientJob Create(string as_Name )
        {
            if ( as_Name == nameof(SystemJobs.EnforceSiteKioskSettings) )
            {
                return new SessionJob( jobPool );
            }

            return null;
        }

        public bool IsSupported( string as_Name )
        {
            // Exact, case-sensitive string comparison against SupportedJobs.
            return Array.Exists( SupportedJobs, j => j == as_Name );
        }


        /// <summary>
        /// Handles a response for an EnforceSiteKioskSettings job. If the client job manager still
        /// knows the job id, a Delete command is sent to that client job on a worker thread, and
        /// the pool entry is removed afterwards. Otherwise the pool entry is removed at once.
        /// </summary>
        private void OnEnforceSiteKioskSettings( k_Job job, k_Response response )
        {
            log.Info("Calling enforce site kiosk on remote", job.Id, response.ToJson());

            if ( clientJobManager.TryGetJob( job.Id, out var clientJob ) )
            {
                var pool = jobPool; // Dispose clears the field while the delete may still run
                // ContinueWith without options runs whatever the outcome of the task returned by
                // Command, so the pool entry is removed after success, failure or cancellation
                // alike.
                Task.Run( () => clientJob.Command( global::Dralevio.Longinus.Client.Net.NonFunctionalSuspender.Default, e_JobCommands.Delete )
                    .ContinueWith( t => pool.RemoveJob( job.Id ), TaskScheduler.Default ) );
                return;
            }

            jobPool.RemoveJob( job.Id );
        }


        /// <summary>
        /// Returns true when the SiteKiosk install directory is known and exists. The environment
        /// variable takes precedence. Only when it is unset is the directory read from local
        /// settings, and then it is stored as both a process and a user variable. Example: variable
        /// unset and settings naming an existing folder gives variables written and true; variable
        /// set to a deleted folder gives false without consulting local settings.
        /// </summary>
        public static bool CheckSiteKioskInstalledAndSetEnviranmentVariable( IEnvironmentDescription environment, ILocalSettings localSettings)
        {
            Requires.NotNull( environment, nameof(environment) );
            Requires.NotNull( localSettings, nameof(localSettings) );

            string installDir = environment.GetEnvironmentVariable(SiteKioskApplicationConfiguration.SiteKioskPathEnvironmentVariable);

            if ( installDir == null )
            {
                try
                {
                    installDir = LoadInstallDir( localSettings );

                    if ( installDir == null )
                    {
                        return false;
                    }

                    log.Info( $"Setting environment variable to : '{SiteKioskApplicationConfiguration.SiteKioskPathEnvironmentVariable}' with SiteKiosk Install directory : '{installDir}'" );

                    environment.SetEnvironmentVariable( SiteKioskApplicationConfiguration.SiteKioskPathEnvironmentVariable, installDir );
                    environment.SetUserVariable( SiteKioskApplicationConfiguration.SiteKioskPathEnvironmentVariable, installDir );
                }
                catch (Exception ex)
                {
                    // Errors are only logged. If the settings read had already succeeded,
                    // installDir still holds that path and the result depends on whether the
                    // directory exists.
                    log.Warn( "Loading path from localsettings xml not possible: " + ex.Message );
                }
            }

            return !string.IsNullOrEmpty( installDir ) && Directory.Exists( installDir );
        }


        /// <summary>
        /// Returns null when the setting is absent or names a directory that does not exist, so
        /// callers never get a path to a missing folder.
        /// </summary>
        public static string LoadInstallDir( ILocalSettings localSettings )
        {
            Requires.NotNull( localSettings, nameof(localSettings) );

            string installDir = localSettings.ReadString( SiteKioskApplicationConfiguration.AppSettingssPath, SiteKioskApplicationConfiguration.SiteKioskInstallationFolder );

            if ( installDir != null && !Directory.Exists( installDir ) )
            {
                installDir = null;
            }

            return installDir;
        }
        

        /// <summary>
        /// Disposes any earlier tracker before replacing it, so repeated calls keep at most one
        /// GeolocationTracker alive.
        /// </summary>
        private void SetupConfiguration()
        {
            geolocationTracker?.Dispose();
            geolocationTracker 
                = new GeolocationTracker( scheduler, blackboardManager, logManager, serviceLocator.FindThrow<IGeoCoordinateWatcher>() );
        }


        /// <summary>
        /// Runs the SiteKiosk setup in a fixed order: install check, application registration,
        /// feature read from the default config, configuration source registration, pushing the
        /// current file text, and starting the log watchdog. Returns false only when the install
        /// check fails; later failures propagate as exceptions.
        /// </summary>
        private bool Initialize( ISessionInformation session, IMessageLogWithTime messageLog )
        {
            if ( !CheckSiteKioskInstalledAndSetEnviranmentVariable( environmentDescription, localSettings ) )
            {
                return false;
            }

            log.Info($"SiteKiosk path: {environmentDescription.ExpandPath( SiteKioskApplicationConfiguration.SiteKioskPath )}");

            var siteKioskApplicationConfiguration = new SiteKioskApplicationConfiguration( environmentDescription );
            appTracker.Add( siteKioskApplicationConfiguration );

            string firstConfigPath = siteKioskApplicationConfiguration.DefConfigPath;

            // Features are read from DefConfigPath only when ConfiguredFeatures, cast to long,
            // equals long.MaxValue and a default config path exists.
            if ( ( ( long ) siteKioskApplicationConfiguration.ConfiguredFeatures ) == long.MaxValue && firstConfigPath != null )
            {
                ReadConfiguredFeatures( firstConfigPath );
            }

            // UTF-8 that emits a byte order mark and throws on invalid byte sequences, so a
            // corrupt config file makes File.ReadAllText in WriteConfiguration throw instead of
            // yielding replacement characters.
            UTF8Encoding utf8Encoding = new UTF8Encoding( true, true );

            var configuration = new k_Configuration
            {
                Source = new k_ConfigFileSource( siteKioskApplicationConfiguration.SecondConfigPath, 0, utf8Encoding )
            };
            // Registered under the job name, which is also the key Dispose uses to remove it.
            configurationManager.AddConfiguration(nameof(SystemJobs.EnforceSiteKioskSettings), configuration);

            WriteConfiguration( siteKioskApplicationConfiguration.SecondConfigPath, utf8Encoding );

            // The '..' segment places the log file one directory above the expanded SiteKiosk
            // path.
            logFileWatchdog = new LogFileWatchdog( messageLog, Path.Combine( environmentDescription.ExpandPath( SiteKioskApplicationConfiguration.SiteKioskPath ), @"..\LongInusErrors.log" ) );
            // Blocks until the watchdog has started, so a start failure surfaces here wrapped in
            // an AggregateException.
            logFileWatchdog.StartAsync().Wait();

            return true;
        }


        /// <summary>
        /// Reads rather than writes. When the second config file exists, its full text is passed to
        /// the app tracker as a configuration change for EnforceSiteKioskSettings; a null path or
        /// missing file does nothing.
        /// </summary>
        private void WriteConfiguration( string secondConfigPath, UTF8Encoding utf8Encoding )
        {
            if ( secondConfigPath != null && File.Exists( secondConfigPath ) )
            {
                log.Info($"Reading configuration for enforce site kiosk from file {secondConfigPath}");

                string fileContent = File.ReadAllText(secondConfigPath, utf8Encoding);
                appTracker.NotifyConfigurationChanged(nameof(SystemJobs.EnforceSiteKioskSettings), secondConfigPath, fileContent, nameof(SiteKioskApplicationConfiguration) );
            }
        }


        /// <summary>
        /// Parses the configured features from the file and reports them. Any exception is logged
        /// at Info level and not rethrown, so a broken default config does not stop Initialize.
        /// </summary>
        private void ReadConfiguredFeatures( string filePath )
        {
            try
            {
                var clientProductFeatures = ConfigParser.ReadConfiguredFeaturesFromFile( filePath );
                appTracker.NotifyConfiguredFeaturesChanged( nameof(SystemJobs.EnforceSiteKioskSettings), clientProductFeatures );
            }
            catch ( Exception ex )
            {
                log.Info( ex, $"Reading configuration for enforce site kiosk from file ({ex.Message}): {filePath}" );
            }
        }


        /// <summary>
        /// Reacts only to changes keyed EnforceSiteKioskSettings, where Value3 carries the new
        /// configuration text. Non-null text is parsed into features and reported, and null reports
        /// that the features were removed. Parse errors are logged and otherwise ignored.
        /// </summary>
        private void AppTracker_ApplicationConfigurationChanged( IAppTracker sender, Dralevio.Common.EventArgs<string, string, string> e )
        {
            if ( e.Value1 != nameof(SystemJobs.EnforceSiteKioskSettings) ) 
            {
                return;
            }

            try
            {
                string changedConfigText = e.Value3;

                if ( changedConfigText != null )
                {
                    var clientProductFeatures =  ConfigParser.ReadConfiguredFeatures( changedConfigText );
                    appTracker.NotifyConfiguredFeaturesChanged( nameof(SystemJobs.EnforceSiteKioskSettings), clientProductFeatures );
                }
                else
                {
                    appTracker.NotifyConfiguredFeaturesRemoved( nameof(SystemJobs.EnforceSiteKioskSettings) );
                }
            }
            catch ( Exception ex )
            {
                log.Info( ex, $"Reading configuration for enforce site kiosk from xml file {ex.Message}" );
            }
        }
    }
}
