/*
 * Keeps the list of monitored application configurations and mirrors their state into the
 * blackboard store, which persists across calls through keyed items. When a watchdog is supplied,
 * each configuration with an executable gets one watchdog rule that checks the process and can
 * close, reset or restart it. The tracker turns rule state changes, console and session events
 * into app events sent through the session information object. Abnormal termination tracking
 * reports apps still marked as running when tracking starts, then refreshes a UTC timestamp every
 * minute. Feature and configuration-file changes are written to the blackboard, and subscribers
 * are notified on a thread-pool task only when the store reports a change. Dispose unsubscribes
 * everything; afterwards All, Add and Remove throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft;

using Dralevio;
using Dralevio.Common;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using static Dralevio.Longinus.Common.Blackboard.Local.Application;
using Dralevio.Common.FileSystem;
using Dralevio.Diagnostic.NLog;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Client.Watchdog.Actions;
using Dralevio.Longinus.Client.Monitoring;
using Dralevio.Framework.Diagnostic;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Application
{
    public class k_AppTracker : IAppTracker, IDisposable, Service.IAppTrackerService
    {
        readonly ILogger a_Log;
        IEventBroker a_EventBroker;
        IBlackboardManager a_BlackboardManager;
        IWatchdog a_Watchdog;
        /// <summary>
        /// Holds the configurations in insertion order, at most one per UniqueName compared
        /// case-insensitively, because Add removes same-named entries first. Its initial capacity
        /// of 5 also sizes a_State, since the constructor reads Capacity before any Add runs.
        /// </summary>
        readonly List<k_ApplicationConfiguration> a_Monitored = new List<k_ApplicationConfiguration> (5);
        /// <summary>
        /// Maps UniqueName, case-insensitively, to the watchdog rule created for it. It exists only
        /// when a watchdog was passed to the constructor and is set back to null in Dispose. Add
        /// and Remove touch it only while a_Watchdog is set.
        /// </summary>
        Dictionary<string, IRule> a_State;
        ISessionInformation a_SessionInformation;
        readonly IScheduler a_Scheduler;
        readonly ILogManager a_LogManager;
        readonly IProcessHelper a_ProcessHelper;
        readonly IOsHelper a_OsHelper;
        readonly ITerminalSessionHelper a_TerminalSessionHelper;

        /// <summary>
        /// Used as the interval of every watchdog rule, so each monitored process is checked every
        /// 3 seconds.
        /// </summary>
        static readonly TimeSpan c_StartDelay = TimeSpan.FromSeconds (3);
        /// <summary>
        /// Passed to the program starter when a rule restarts an application.
        /// </summary>
        static readonly TimeSpan c_StartupTime = TimeSpan.FromSeconds (15);

        /// <summary>
        /// Non-null exactly while abnormal termination tracking runs;
        /// IsAbnormalTerminationTrackingStarted reads this field alone.
        /// </summary>
        ICallbackSchedulerEvent a_RunningStateNoticeScheduledEvent;
        bool a_Disposed;
        /// <summary>
        /// Backing delegates for the two public events. They are raised inside Task.Run, so
        /// handlers run on the thread pool rather than on the caller's thread.
        /// </summary>
        Action<IAppTracker, EventArgs<string, ClientProductFeatures>> a_ApplicationConfiguredFeaturesChanged;
        Action<IAppTracker, EventArgs<string, string, string>> a_ApplicationConfigurationChanged;

        public k_AppTracker (IEventBroker ak_EventBroker, ILoggerFactory loggerFactory,
            IBlackboardManager ak_BlackboardManager,
            IWatchdog ak_Watchdog,
            IScheduler ak_Scheduler, ILogManager ak_LogManager,
            ISessionInformation ak_SessionInformation, IProcessHelper processHelper,
            IOsHelper osHelper, ITerminalSessionHelper terminalSessionHelper,
            IEnumerable<k_ApplicationConfiguration> monitoredAppsCfg)
        {
            // The event broker, watchdog, session information and initial configurations are not
            // checked and may be null; each feature that needs them is then skipped.
            Requires.NotNull (ak_BlackboardManager, nameof (ak_BlackboardManager));
            Requires.NotNull (ak_Scheduler, nameof (ak_Scheduler));
            Requires.NotNull (ak_LogManager, nameof (ak_LogManager));
            Requires.NotNull (loggerFactory, nameof (loggerFactory));
            Requires.NotNull (processHelper, nameof (processHelper));
            Requires.NotNull (osHelper, nameof (osHelper));
            Requires.NotNull (terminalSessionHelper, nameof (terminalSessionHelper));

            a_EventBroker = ak_EventBroker;
            a_BlackboardManager = ak_BlackboardManager;
            a_Scheduler = ak_Scheduler;
            a_LogManager = ak_LogManager;
            a_ProcessHelper = processHelper;
            a_OsHelper = osHelper;
            a_TerminalSessionHelper = terminalSessionHelper;
			a_Log = loggerFactory.Create(nameof (k_AppTracker));

            // Watchdog
            a_Watchdog = ak_Watchdog;
            // The rule map and the watchdog subscription must exist before the configurations
            // below are added, otherwise the initial applications would get no rules.
            if (ak_Watchdog != null) {
                a_Watchdog.RuleStateChangedEvent += HandleWatchdogRuleStateChangedEvent;
                a_State = new Dictionary<string, IRule> (a_Monitored.Capacity, StringComparer.OrdinalIgnoreCase);
            }

            if (monitoredAppsCfg != null) {
                foreach (var cfg in monitoredAppsCfg) {
                    Add (cfg);
                }
            }

            a_SessionInformation = ak_SessionInformation;
            // Handlers are registered only when both the broker and session information exist, the
            // same condition Dispose uses to remove them.
            if (a_EventBroker != null && a_SessionInformation != null) {
                a_EventBroker.AddHandler (k_EventNames.m_ConsoleEstablished, OnConsoleEstablished);
                a_EventBroker.AddHandler (k_EventNames.m_SessionLoggedIn, OnSessionLoggedIn);
            }
			
            a_Log.Info("Application tracking initialized");
        }

        public void Dispose ()
        {
            // The flag is set first so that All, Add and Remove reject calls from here on. A
            // second Dispose finds the broker, watchdog and scheduled event already cleared and
            // only logs again.
            a_Disposed = true;

            // Stopping tracking also removes the running timestamp and every running-app mark. A
            // clean dispose therefore leaves nothing for the next StartAbnormalTerminationTracking
            // to report.
            StopAbnormalTerminationTracking ();

            if (a_EventBroker != null && a_SessionInformation != null) {
                a_EventBroker.RemoveHandler (k_EventNames.m_ConsoleEstablished, new EventHandler (OnConsoleEstablished));
                a_EventBroker.RemoveHandler (k_EventNames.m_SessionLoggedIn, new EventHandler (OnSessionLoggedIn));
            }
            a_EventBroker = null;
            a_SessionInformation = null;

            if (a_Watchdog != null && a_State != null) {
                // Every rule this tracker created is taken out of the watchdog before the map is
                // dropped. Rules added to the watchdog by other code stay there.
                foreach (var ruleInState in a_State) {
                    a_Watchdog.RemoveRule (ruleInState.Value, true);
                }

                a_State = null;
                a_Watchdog.RuleStateChangedEvent -= HandleWatchdogRuleStateChangedEvent;
                a_Watchdog = null;
            }
			
            a_Log.Info("Application tracking disposed");
        }

        /// <summary>
        /// Only All, Add and Remove call this. The notification and service members keep working
        /// after Dispose, as far as their own null checks allow.
        /// </summary>
        void CheckDisposed()
        {
            if (a_Disposed) {
                throw new ObjectDisposedException (nameof(k_AppTracker));
            }
        }
		
        #region Abnormal termination

        public void StartAbnormalTerminationTracking()
        {
            // Calling it again while the minute timer exists does nothing, so the leftover-state
            // reporting below runs once per start.
            if (IsAbnormalTerminationTrackingStarted) {
                return;
            }

            // first remove old states if present
            try {
                DateTime runningTStamp;
                // A timestamp is still present only if tracking was not stopped through
                // StopAbnormalTerminationTracking since the last write. Apps still flagged true
                // under RunningApps are then reported as ApplicationAlertedCritical at that last
                // timestamp, which is at most about one refresh period old.
                if (TryGetRunningStateTimestamp (out runningTStamp)) {
                    foreach (var appExePath in a_BlackboardManager.Get (k_ClassPath<RunningApps>.FP)) {
                        // Entries whose value is not the boolean true are skipped.
                        // NotifyRunningState writes true on launch and deletes the entry on
                        // termination, so false is not expected here.
                        if (appExePath.Value.Value is bool && (bool)appExePath.Value.Value) {
                            a_SessionInformation.SendAppEvent (appExePath.Key, e_SystemActivityEvent.ApplicationAlertedCritical, runningTStamp);
                        }
                    }
                }
            } catch (Exception ex) {
                a_Log.Warn (ex, $"Failed to send application close event because of state restoration error: { ex.Message }");
            }

            // The marks are cleared whether or not reporting succeeded, so the same apps are not
            // reported again on a later start.
            DeleteRunningState (null);
            try {
                // Unlike the block above, this runs without a timestamp check. Each self-serviced
                // entry is reported with its own stored time, so an app that called
                // NotifyRunningState but never RemoveRunningState is reported as critical here.
                var selfServicedRunningApps = GetSelfServicedRunningAppStates();
                foreach (var appExePath in selfServicedRunningApps)
                {
                    a_SessionInformation.SendAppEvent(appExePath.Key, e_SystemActivityEvent.ApplicationAlertedCritical, appExePath.Value);
                }
            } catch (Exception ex) {
                a_Log.Warn (ex, $"Failed to send application close event because of state restoration error: { ex.Message }");
            }
            DeleteSelfServicedRunningState (null);

            // Begin running state setup
            NotifyRunningTimestampInState();
            a_RunningStateNoticeScheduledEvent = a_Scheduler.AddPeriodicEvent (NotifyRunningTimestampInState, null,
                DateTime.UtcNow.AddMinutes(1), TimeSpan.FromMinutes (1));
        }

        public bool IsAbnormalTerminationTrackingStarted { get { return a_RunningStateNoticeScheduledEvent != null; } }

        public void StopAbnormalTerminationTracking ()
		{
			if (!IsAbnormalTerminationTrackingStarted) {
                return;
            }

            // The timer is removed before the timestamp is deleted, so a pending tick cannot write
            // it back afterwards.
            a_Scheduler.RemoveEvent (a_RunningStateNoticeScheduledEvent);
            a_RunningStateNoticeScheduledEvent = null;
            RemoveRunningTimestampFromState ();
            DeleteRunningState (null);
        }

        bool TryGetRunningStateTimestamp (out DateTime output)
        {
            DateTime updatedUtc;
            // The blackboard's own update time is read but ignored; only the stored DateTime value
            // counts.
            if (a_BlackboardManager.TryGetItem (k_ClassPath<RunningTimeStamp>.FN, out output, out updatedUtc)) {
                return true;
            }
            return false;
        }

        void DeleteRunningState (string appName)
        {
            try {
                // A null or empty name deletes every RunningApps entry through the trailing
                // wildcard. A given name deletes just that entry. Store errors are logged at Info
                // level and never thrown.
                if (!string.IsNullOrEmpty (appName)) {
                    a_BlackboardManager.RemoveItem (k_ClassPath<RunningApps>.FP + appName);
                } else {
                    a_BlackboardManager.RemoveAllItems (k_ClassPath<RunningApps>.FP + "*");
                }
            }
            catch (Exception ex) {
                a_Log.Info (ex, $"*'{k_ClassPath<RunningApps>.FP}' blackboard item access error: { ex.Message }");
            }
        }
		
        void RemoveRunningTimestampFromState ()
        {
            try
            {
                a_BlackboardManager.RemoveItem (k_ClassPath<RunningTimeStamp>.FN);
            }
            catch (Exception ex)
            {
                a_Log.Info (ex, $"'{k_ClassPath<RunningTimeStamp>.FN}' blackboard item access error: {ex.Message}");
            }
        }

        void NotifyRunningState (string appName, e_SystemActivityEvent ae_SystemActivityEvent)
        {
            // The name is checked before the try block, so an empty name throws instead of being
            // logged.
            if (string.IsNullOrEmpty (appName)) {
                throw new ArgumentException (nameof (appName));
            }

            try {
                // Launched sets the running mark, and Terminated or AlertedCritical delete it. Any
                // other event leaves the store untouched. These marks are what
                // StartAbnormalTerminationTracking reports as critical.
                switch (ae_SystemActivityEvent) {
                    case e_SystemActivityEvent.ApplicationTerminated:
                    case e_SystemActivityEvent.ApplicationAlertedCritical:
                        DeleteRunningState (appName);
                        break;
                    case e_SystemActivityEvent.ApplicationLaunched:
                        a_BlackboardManager.CmpNSetValue (k_ClassPath<RunningApps>.FP + appName, true);
                        break;
                }
            } catch (Exception ex) {
                a_Log.Warn (ex, $"Failed to update application close state because of blackboard error: { ex.Message }");
            }
        }
        #endregion

        #region Running state tracking

        void NotifyRunningTimestampInState()
        {
            // This overload lets blackboard exceptions escape; the scheduler uses the object
            // overload below, which catches them.
            a_BlackboardManager.CmpNSetValue (k_ClassPath<RunningTimeStamp>.FN, DateTime.UtcNow);
        }

        Dictionary<string, DateTime> GetSelfServicedRunningAppStates()
        {
            var res = new Dictionary<string, DateTime>();
            foreach (KeyValuePair<string, r_Expirable> keyValue in a_BlackboardManager.Get(k_ClassPath<SelfServicedRunningApp>.FP))
            {
                // Values that are not DateTime are skipped, so only stamps written by
                // NotifySelfServicedRunningState are returned.
                if (keyValue.Value.Value is DateTime)
                {
                    res.Add(keyValue.Key, (DateTime)keyValue.Value.Value);
                }
            }

            return res;
        }

        void DeleteSelfServicedRunningState(string appName)
        {
            try
            {
                // As with DeleteRunningState, an empty name clears all self-serviced entries
                // through the wildcard.
                if (!string.IsNullOrEmpty(appName))
                {
                    a_BlackboardManager.RemoveItem(k_ClassPath<SelfServicedRunningApp>.FP + appName);
                }
                else
                {
                    a_BlackboardManager.RemoveAllItems(k_ClassPath<SelfServicedRunningApp>.FP + "*");
                }
            }
            catch (Exception ex)
            {
                a_Log.Info(ex, $"*'{k_ClassPath<RunningApps>.FP}' blackboard item access error: {ex.Message}");
            }
        }

        void NotifySelfServicedRunningState(string appName)
        {
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException(nameof(appName));
            }

            try
            {
                // Each call overwrites the stamp with the current UTC time; GetRunningStateStamp
                // returns the latest one.
                a_BlackboardManager.CmpNSetValue(k_ClassPath<SelfServicedRunningApp>.FP + appName, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                a_Log.Warn(ex, $"Failed to serialize and set self serviced application '{appName}' running state to name-value storage because of error: {ex.Message}");
            }
        }

        void NotifyRunningTimestampInState(object _)
        {
            try
            {
                NotifyRunningTimestampInState();
            }
            catch (Exception ex)
            {
                a_Log.Info(ex, $"Failed to set running time stamp as init state because of '{k_ClassPath<RunningTimeStamp>.FN}' blackboard item access error: {ex.Message}");
            }
        }

        #endregion

        #region IAppTracker

        public event Action<IAppTracker, EventArgs<string, ClientProductFeatures>> ApplicationConfiguredFeaturesChanged
        {
            add { a_ApplicationConfiguredFeaturesChanged += value; }
            remove { a_ApplicationConfiguredFeaturesChanged -= value; }
        }

        public event Action<IAppTracker, EventArgs<string, string, string>> ApplicationConfigurationChanged
        {
            add { a_ApplicationConfigurationChanged += value; }
            remove { a_ApplicationConfigurationChanged -= value; }
        }

        #region Monitored applications configuration

        public IEnumerable<IApplicationInfo> GetAllInfos ()
        {
            // The iterator is lazy: state is read when each item is produced, and changing the
            // list through Add or Remove during enumeration makes List throw
            // InvalidOperationException. A Stable rule gives Working and any other rule state
            // gives NotWorking. NotMonitored means there is no watchdog or no rule, for example
            // when the executable is empty.
            foreach (var cfg in a_Monitored) {
                e_ApplicationState appState = e_ApplicationState.NotMonitored;
                if (a_State != null) {
                    IRule ruleInState;
                    if (a_State.TryGetValue (cfg.UniqueName, out ruleInState)) {
                        appState = (ruleInState.State == e_RuleState.Stable ? e_ApplicationState.Working : e_ApplicationState.NotWorking);
                    }
                }
                yield return new k_ApplicationInfo (cfg.Executable, cfg.UniqueName, cfg.ScrSvrForUsage, appState);
            }
        }

        public IEnumerable<k_ApplicationConfiguration> All
        {
            get {
                CheckDisposed();
                a_Log.Debug ("All, count={0}", a_Monitored.Count);
                // Returns the internal list itself, not a copy, so callers see later Add and
                // Remove changes.
                return a_Monitored;
            }
        }

        public void Add(k_ApplicationConfiguration appConfig)
        {
            Requires.NotNull (appConfig, nameof(appConfig));
            CheckDisposed ();

            // cached features are loaded before Remove clears them, and stored again once added
            if ((long)appConfig.ConfiguredFeatures == long.MaxValue) {
                LoadConfiguredFeaturesOfApplication (appConfig);
            }
            // Removal is by UniqueName, case-insensitively, so adding a configuration whose name
            // already exists replaces the old one and its rule.
            Remove (appConfig);
            a_Monitored.Add (appConfig);
            if ((long)appConfig.ConfiguredFeatures != long.MaxValue) {
                StoreConfiguredFeaturesOfApplication (appConfig);
            }
            // A rule is created only with a watchdog, and CreateWatchdogRuleForApplication also
            // skips configurations without an executable.
            if (a_Watchdog != null) {
                CreateWatchdogRuleForApplication (appConfig);
            }
            a_Log.Debug ("Add `{0}`, total count={1}", appConfig.DisplayName, a_Monitored.Count);
        }

        // returns true if this set had currently this app config
        public bool Remove (k_ApplicationConfiguration ak_AppConfig)
        {
            // Every configuration with the same name loses its rule before the list entries go.
            // The features key is cleared even when no entry matched, so the return value reports
            // only list removal.
            Requires.NotNull (ak_AppConfig, nameof(ak_AppConfig));
            CheckDisposed ();

            var nameToRemove = ak_AppConfig.UniqueName;
            // remove from watchdog
            if (a_Watchdog != null) {
                // first remove all rules for apps with the same name
                foreach (var appCfgToDel in a_Monitored.Where (a => string.Equals (a.UniqueName, nameToRemove, StringComparison.OrdinalIgnoreCase))) {
                    RemoveWatchdogRuleOfApplication (appCfgToDel);
                }
            }
            ClearConfiguredFeaturesOfApplication (ak_AppConfig);
            // then remove given app cfg
            int fiRemoved = a_Monitored.RemoveAll (a => string.Equals (a.UniqueName, nameToRemove, StringComparison.OrdinalIgnoreCase));
			
            a_Log.Debug ("Remove `{1}` by object, total count={0}", a_Monitored.Count, ak_AppConfig.DisplayName);
            return fiRemoved > 0; // app configured features removed inside
        }

        public void NotifyConfiguredFeaturesChanged (string appName, ClientProductFeatures ae_ConfiguredFeatures)
        {
            k_ApplicationConfiguration cfg;
            // Unknown names are ignored silently, without an exception.
            if (!TryFindConfiguration (appName, out cfg)) {
                return;
            }
            // update state and fire event
            cfg.ConfiguredFeatures = ae_ConfiguredFeatures;
            StoreConfiguredFeaturesOfApplication (cfg);
        }

        public void NotifyConfiguredFeaturesRemoved (string appName)
        {
            k_ApplicationConfiguration cfg;
            // Clearing raises the features event with None only if a stored item was really
            // removed.
            if (!TryFindConfiguration (appName, out cfg)) {
                return;
            }
            // update state and fire event
            ClearConfiguredFeaturesOfApplication (cfg);
        }

        public void NotifyConfigurationChanged (string as_AppName, string as_FilePath, string as_FileContent, string as_SetMethod)
        {
            // The file must exist even when content is passed in, because its properties are read
            // from disk below.
            if (!File.Exists (as_FilePath)) {
                throw new ArgumentException (nameof (as_FilePath), nameof (as_FilePath));
            }

            // The stored file info holds the full path, SHA-256 hash and creation and modification
            // dates, gathered through the local file system provider.
            var neededProperties = e_FilePropertyMask.FullPath | e_FilePropertyMask.GenericHashSha256 | e_FilePropertyMask.DateCreated | e_FilePropertyMask.DateLastModified;
            var fileSystem = new k_LocalFileSystem (new k_LocalFilePropertyProvider (new FileOpener ()));
            var itemInfo = fileSystem.Get (as_FilePath, new r_FileProperties (neededProperties));

            // update state and fire event
            if (as_FileContent == null) {
                // The three-argument service overload passes null here, so the content is then
                // read from disk as text.
                as_FileContent = File.ReadAllText (as_FilePath);
            }
            // File info and set method are written whatever their outcome. Only a change of the
            // stored content raises ApplicationConfigurationChanged, carrying name, path and
            // content.
            a_BlackboardManager.CmpNSetValue (CtS.SiteRemote.Config.Files.GetFileInfoKey(as_AppName), itemInfo);
            if (!string.IsNullOrEmpty (as_SetMethod)) {
                a_BlackboardManager.CmpNSetValue (CtS.SiteRemote.Config.Files.GetSetMethodKey(as_AppName), as_SetMethod);
            }
            if (a_BlackboardManager.CmpNSetValue (CtS.SiteRemote.Config.Files.GetContentKey(as_AppName), as_FileContent)) {
                Task.Run (() =>
                    a_ApplicationConfigurationChanged?.Invoke(this, new EventArgs<string, string, string>(as_AppName, as_FilePath, as_FileContent))
                    );
            }
        }

        public void NotifyConfigurationRemoved (string as_AppName)
        {
            // update state and fire event
            a_BlackboardManager.RemoveAllItems (CtS.SiteRemote.Config.Files.GetFileInfoKey(as_AppName + "*"));
            // The wildcard is appended to the app name before the key is built. The change event,
            // with null path and content, fires only if at least one content item was removed; the
            // file info removal count is ignored.
            if (a_BlackboardManager.RemoveAllItems (CtS.SiteRemote.Config.Files.GetContentKey(as_AppName + "*")) > 0) {
                Task.Run (() =>
                    a_ApplicationConfigurationChanged?.Invoke(this, new EventArgs<string, string, string>(as_AppName, null, null))
                );
            }
        }

		#endregion
		#region IAppTrackerService: what the programs of this machine report (the kiosk plug-in)

		/// <summary>
		/// Lookup is case-insensitive and matches only the monitored list, not watchdog rules.
		/// </summary>
		public bool IsRegistered (string appName) => TryFindConfiguration (appName, out _);
		public void NotifyStarted (string as_AppName) => NotifyEvent (as_AppName, e_SystemActivityEvent.AppStarted);
		public void NotifyClosed (string as_AppName) => NotifyEvent (as_AppName, e_SystemActivityEvent.AppClosed);
		public void NotifyCrashed (string as_AppName) => NotifyEvent (as_AppName, e_SystemActivityEvent.AppCrashed);
		public void NotifyIdle (string as_AppName) => NotifyEvent (as_AppName, e_SystemActivityEvent.AppIdle);
		public void NotiryIdleResumed (string as_AppName) => NotifyEvent (as_AppName, e_SystemActivityEvent.AppUsed);
		/// <summary>
		/// Forwards to session information without checking that the app is registered. It throws
		/// NullReferenceException when no session information was supplied or after Dispose.
		/// </summary>
		public void NotifyEvent (string as_AppName, e_SystemActivityEvent ae_Event) => a_SessionInformation.SendSessionInformation (as_AppName, ae_Event);
		/// <summary>
		/// Passing null content makes the four-argument overload read the file itself.
		/// </summary>
		public void NotifyConfigurationChanged (string as_AppName, string as_FilePath, string as_SetMethod) => NotifyConfigurationChanged (as_AppName, as_FilePath, null, as_SetMethod);

		#endregion
		#region Running state tracking
		
		public DateTime? GetRunningStateStamp (string appName)
		{
            if (string.IsNullOrEmpty (appName)) {
                throw new ArgumentException (nameof (appName));
            }
			
			// Throws ApplicationNotFoundException for names not in the monitored list, compared
			// case-insensitively.
			EnsureApplicationExists (appName);

		    try
		    {
		        var value = default(DateTime);
				// Store errors are logged and give null, the same result as no stamp.
				if (a_BlackboardManager.TryGetValue (k_ClassPath<SelfServicedRunningApp>.FP + appName, out value)) {
					return value;
				}
			} catch (Exception ex) {
				a_Log.Warn (ex, "Failed to get value from name-value storage because of error: {0}", ex.Message);
			}

			return null;
		}

		public void NotifyRunningState (string appName)
		{
            if (string.IsNullOrEmpty (appName)) {
                throw new ArgumentException (nameof (appName));
            }

			EnsureApplicationExists (appName);

		    // The stamp stays until RemoveRunningState deletes it. A stamp left behind is reported
		    // as critical the next time abnormal termination tracking starts.
		    NotifySelfServicedRunningState (appName);
		}

		public void RemoveRunningState (string appName)
		{
            if (string.IsNullOrEmpty (appName)) {
                throw new ArgumentException (nameof (appName));
            }

			EnsureApplicationExists (appName);

		    DeleteSelfServicedRunningState (appName);
		}
		
		#endregion
		#region Configured features
		
		bool LoadConfiguredFeaturesOfApplication (k_ApplicationConfiguration ak_AppConfig)
		{
		    // With no cached value the configuration is left unchanged and keeps its marker value.
		    if (!a_BlackboardManager.TryGetValue (CtS.SiteRemote.Config.Files.GetFeaturesKey(ak_AppConfig.UniqueName), out ClientProductFeatures featuresCached)) {
                return false;
			}
			
			ak_AppConfig.ConfiguredFeatures = featuresCached;
			return true;
		}

		bool StoreConfiguredFeaturesOfApplication (k_ApplicationConfiguration ak_AppConfig)
		{
			// No event fires when the store reports no change, so storing the same features twice
			// notifies only once.
			if (!a_BlackboardManager.CmpNSetValue(CtS.SiteRemote.Config.Files.GetFeaturesKey(ak_AppConfig.UniqueName), ak_AppConfig.ConfiguredFeatures)) {
				return false;
			}

            // The arguments are built before Task.Run, so the event carries the value just stored
            // even if the configuration changes before the task runs.
            var eventArgs = new EventArgs<string, ClientProductFeatures>(ak_AppConfig.UniqueName, ak_AppConfig.ConfiguredFeatures);
            Task.Run (() =>
                       a_ApplicationConfiguredFeaturesChanged?.Invoke(this, eventArgs)
            );
			return true;
		}

		bool ClearConfiguredFeaturesOfApplication(k_ApplicationConfiguration ak_AppConfig)
		{
		    // The event reports None, and only when an item was actually removed.
		    var messageToEvent = new EventArgs<string, ClientProductFeatures>(ak_AppConfig.UniqueName, ClientProductFeatures.None);
            if (!a_BlackboardManager.RemoveItem(CtS.SiteRemote.Config.Files.GetFeaturesKey(ak_AppConfig.UniqueName))) {
				return false;
			}
            Task.Run (() =>
                a_ApplicationConfiguredFeaturesChanged?.Invoke (this, messageToEvent)
            );
			return true;
		}
		#endregion
		#region Watchdog
		
		void CreateWatchdogRuleForApplication (k_ApplicationConfiguration ak_AppConfig)
		{
            Requires.NotNull (ak_AppConfig, nameof(ak_AppConfig));

            // Without an executable there is nothing to watch. The app then gets no rule and
            // reports NotMonitored.
            if (string.IsNullOrEmpty (ak_AppConfig.Executable)) {
                return;
            }

            a_Log.Info ("New watchdog rule: app=\"{0}\", startIt={1}, exectutable=\"{2}\"", ak_AppConfig.UniqueName, ak_AppConfig.Start, ak_AppConfig.Executable);
                
            var rule = new k_Rule ();
            rule.Name = rule.ApplicationName = ak_AppConfig.UniqueName;
            rule.SendSessionCommands = ak_AppConfig.SendSessionCommands;
            rule.Interval = c_StartDelay;

            // Preparation finds the process by executable path; the two tests then require it to
            // be running and responding.
            var findAction = FindProcessAction.CreateForProcessExecutable (a_ProcessHelper, ak_AppConfig.Executable);
            rule.AddPreparationAction (findAction);

            var aliveTestAction = new k_ProcessRunningTest ();
            aliveTestAction.Initialize (null);
            rule.AddTestAction (aliveTestAction);

            var respondingTestAction = new k_ProcessRespondingTest ();
            respondingTestAction.Initialize (null);
            rule.AddTestAction (respondingTestAction);

            // Without Start the rule only observes. With Start, failure actions are added in this
            // order: close the program, optionally reset, then start a new instance.
            if (ak_AppConfig.Start) {
                // after timeout, try closing program so that new one could be instantly created later
                var closeProgramAction = new k_CloseProgramAction ();
                closeProgramAction.Initialize (null);
                rule.AddFailureAction (closeProgramAction);

                // The reset is added only when MinFailuresInTime is above zero, with the restart
                // check window converted from seconds. It is paired with a console-session check
                // through the & operator.
                if (ak_AppConfig.MinFailuresInTime > 0) {
                    // reset from the console session if too frequently restarted
                    var resetAction = new k_ResetAction (a_OsHelper);
                    resetAction.OnReset += OnWatchdogRuleReset;
                    resetAction.Initialize (null, ak_AppConfig.MinFailuresInTime, TimeSpan.FromSeconds (ak_AppConfig.RestartCheckTimeInS));
                    rule.AddFailureAction (new k_ConsoleSessionIsActiveAction (a_TerminalSessionHelper) & resetAction);
                }

                // then just create new process instance (a good choice for client console apps)
                var wrapperAction = new TopMostProgramStarter (a_ProcessHelper);
                // The working directory is the executable's folder, and missing arguments become
                // an empty string.
                wrapperAction.Initialize (null, ak_AppConfig.Executable, Path.GetDirectoryName (ak_AppConfig.Executable), ak_AppConfig.Arguments ?? string.Empty,
                                          c_StartupTime, true, ak_AppConfig.StartMaximized, ak_AppConfig.StartTopMost, false);
                rule.AddFailureAction (new k_ConsoleSessionIsActiveAction (a_TerminalSessionHelper) & wrapperAction);
            }

            // Add's preceding Remove drops any rule under the same name, keeping this
            // Dictionary.Add from throwing on a duplicate key.
            a_State.Add (ak_AppConfig.UniqueName, rule);

            a_Watchdog.AddRule (rule);
		    // If the rule already has a state right after AddRule, it is reported at once: Stable
		    // gives ApplicationLaunched, any other state ApplicationTerminated.
		    if (rule.SendSessionCommands && rule.State != e_RuleState.None) {
		        var stateEvent = rule.State == e_RuleState.Stable
		            ? e_SystemActivityEvent.ApplicationLaunched
		            : e_SystemActivityEvent.ApplicationTerminated;
                a_Log.Info("Sending app event (rule/state) {0} for '{1}' on add", stateEvent, rule.ApplicationName);
                a_SessionInformation.SendAppEvent(rule.ApplicationName, stateEvent);
            }
		}

        void OnWatchdogRuleReset (k_ActionBase sender)
        {
            try {
                var appName = string.Empty;
                // A null sender still produces a log entry, with an empty application name.
                if (sender != null) {
                    appName = sender.Rule.ApplicationName;
                }
                // Writing to the log manager is skipped when none was supplied; its failures are
                // only logged here.
                a_LogManager?.Error (1015, "Application was reset by watchdog", "Too frequently restarted application '" + appName + "' was resetted.");
            } catch (Exception ex) {
                a_Log.Info (ex, "Failed to log to LogMessages because of error: {0}", ex.Message);
            }
        }

        void RemoveWatchdogRuleOfApplication (k_ApplicationConfiguration ak_AppConfig)
        {
            // Configurations without an executable never got a rule, so there is nothing to
            // remove.
            if (string.IsNullOrEmpty (ak_AppConfig.Executable)) {
                return;
            }

            IRule rule;
            if (!a_State.TryGetValue (ak_AppConfig.UniqueName, out rule)) {
                return;
            }

            if (a_State.Remove (ak_AppConfig.UniqueName)) {
                // The rule leaves the watchdog only if it was removed from the map, so one rule is
                // not removed twice.
                a_Watchdog.RemoveRule (rule, true);                
            }
        }
		
		void HandleWatchdogRuleStateChangedEvent (IRule rule, e_RuleState oldState, e_RuleState newState)
		{
		    // Rules without an application name, rules that send no session commands, and changes
		    // into None are ignored.
		    if (rule == null || string.IsNullOrEmpty (rule.ApplicationName) || !rule.SendSessionCommands || newState == e_RuleState.None) {
                return;
            }

            try {
                e_SystemActivityEvent sysEvent;
                // Examples: None to Stable gives Launched, which is sent. Stable to Unstable gives
                // AlertedCritical, which is sent. None to Unstable gives Terminated, which is not
                // sent as a plain app event and goes out as a duplicate close instead.
                if (newState == e_RuleState.Stable) {
                    sysEvent = e_SystemActivityEvent.ApplicationLaunched;
                } else if (oldState != e_RuleState.None) {
                    sysEvent = e_SystemActivityEvent.ApplicationAlertedCritical;
                } else {
                    sysEvent = e_SystemActivityEvent.ApplicationTerminated;
                }

                var needToSend = oldState != e_RuleState.None || newState != e_RuleState.Unstable;

                // The running marks are updated before sending, so a send failure still leaves the
                // store matching the rule's state.
                NotifyRunningState (rule.ApplicationName, sysEvent);
                a_Log.Info ("Sending app event (watchdog) " + sysEvent + " for '" + rule.ApplicationName + "'");

                if (needToSend) {
                    a_SessionInformation.SendAppEvent (rule.ApplicationName, sysEvent);
                }
                else {
                    if (sysEvent == e_SystemActivityEvent.ApplicationLaunched) {
                        a_SessionInformation.SendDuplicateOfAppStarted (rule.ApplicationName);
                    }
                    else {
                        a_SessionInformation.SendDuplicateOfAppClosed (rule.ApplicationName);
                    }
                }
            }
            catch (Exception ex) {
                a_Log.Warn (ex, "Failed to transmit application state to the server because of error: " + ex.Message);
            }
        }
		#endregion
		#region Session information enhancements

        void OnConsoleEstablished(object sender, EventArgs eventArgs)
        {
            if (a_Watchdog == null) {
                return;
            }
            // Every stable rule that sends session commands is reported as ApplicationTerminated,
            // including rules this tracker did not create.
            foreach (var rule in a_Watchdog.Rules.Where (r => r.SendSessionCommands && r.State == e_RuleState.Stable)) {
                a_Log.Info ("Sending app event (watchdog) " + e_SystemActivityEvent.ApplicationTerminated + " for '" + rule.ApplicationName + "'");
                a_SessionInformation.SendAppEvent (rule.ApplicationName, e_SystemActivityEvent.ApplicationTerminated);
            }
        }

        void OnSessionLoggedIn(object sender, EventArgs eventArgs)
        {
            // The direct cast throws InvalidCastException for other argument types, and that
            // exception is not caught here.
            var activityEventArgs = (EventArgs<e_SystemActivityEvent>) eventArgs;
            if (activityEventArgs.Value != e_SystemActivityEvent.SessionLoggedIn && activityEventArgs.Value != e_SystemActivityEvent.SessionLoggedOut) {
                return;
            }
            if (a_Watchdog == null) {
                return;
            }

            // Rules are picked if they send session commands or match a monitored name exactly,
            // case-sensitively unlike the lookups elsewhere, and they must be Stable. Login sends
            // a duplicate start and logout a duplicate close for each.
            foreach (var cfg in
                a_Watchdog.Rules.Where (cfg => cfg.SendSessionCommands || a_Monitored.Any (r => r.UniqueName == cfg.ApplicationName))
                    .Where (cfg => cfg.State == e_RuleState.Stable)) {
                var sysEvent = activityEventArgs.Value == e_SystemActivityEvent.SessionLoggedIn
                                   ? e_SystemActivityEvent.ApplicationLaunched
                                   : e_SystemActivityEvent.ApplicationTerminated;
                a_Log.Info ("Sending app event (session) " + sysEvent + " for '" + cfg.ApplicationName + "'");

                if (sysEvent == e_SystemActivityEvent.ApplicationLaunched) {
                    a_SessionInformation.SendDuplicateOfAppStarted (cfg.ApplicationName);
                } else {
                    a_SessionInformation.SendDuplicateOfAppClosed (cfg.ApplicationName);
                }
            }
        }

		#endregion

		void EnsureApplicationExists(string appName)
		{
			// Compared case-insensitively, like TryFindConfiguration.
			if (!a_Monitored.Any(c_ => string.Equals(c_.UniqueName, appName, StringComparison.OrdinalIgnoreCase))) {
				throw new ApplicationNotFoundException(appName);
			}
		}
		
		bool TryFindConfiguration(string appName, out k_ApplicationConfiguration cfg)
		{
			// Returns the first match in list order; Add keeps names unique, so there is at most
			// one.
			cfg = a_Monitored.Find(c_ => string.Equals(c_.UniqueName, appName, StringComparison.OrdinalIgnoreCase));
			return cfg != null;
		}
		#endregion

        internal sealed class TopMostProgramStarter : Dralevio.Longinus.Client.Watchdog.Actions.k_StartProgramAction
        {
            public TopMostProgramStarter (IProcessHelper processHelper) : base (processHelper)
            {
            }

            /// <summary>
            /// Starts the session monitor in the console session with the process id and start time
            /// as invariant-culture numbers, for example "-m4321 -t" followed by the tick count.
            /// Any exception falls back to the base implementation.
            /// </summary>
            protected override void MakeWindowTopMost (System.Diagnostics.Process ps, DateTime started)
            {
                var psi = new System.Diagnostics.ProcessStartInfo (
                    SiteRemoteClientTools.GetSessionMonitorFullPath(),
                    "-m" + ps.Id.ToString (System.Globalization.NumberFormatInfo.InvariantInfo) +
                    " -t" + started.Ticks.ToString (System.Globalization.NumberFormatInfo.InvariantInfo));
                try {
                    // The returned object is disposed at once, so the starter does not wait for
                    // the monitor to finish.
                    using (processHelper.StartVisibleInConsoleSession (false, psi)) {}
                } catch {
                    base.MakeWindowTopMost (ps, started);
                }
            }
        }
    }
}
