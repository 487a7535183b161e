/*
 * Connects an application tracker and a session-information manager to the host's service locator,
 * and takes them down again on dispose. Initialize resolves its dependencies with FindThrow,
 * builds the session manager, and passes that same instance to the tracker along with the
 * monitored-app configuration. It then hooks the user-event, maintenance-screen and
 * app-state-request handlers, starts abnormal-termination tracking, and registers both services.
 * Each handler turns its trigger into activity events sent through the shared session manager.
 * Dispose undoes these steps and uses a null _serviceLocator to mark the component as not
 * initialized or already disposed.
 */
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.SessionInformation;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;
using System;
using System.Linq;

namespace Dralevio.Longinus.Client.Application
{
  /// <summary>
  /// Component that tracks applications and reports their session events.
  /// </summary>
  public class ApplicationTrackerComponent : IComponent, IServiceLocator, IDisposable
  {
    private ILogger _log;
    private k_AppTracker _appTracker;
    private IServiceLocator _serviceLocator;
    /// <summary>
    /// Created in Initialize and shared by the tracker and all three handlers. Dispose sets it to
    /// null.
    /// </summary>
    private SessionInformationManager _sessionInformationManager;
    private IWatchdog _watchdog;

    /// <inheritdoc />
    public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
    {
      _serviceLocator = ak_SvLocator;
      IBlackboardManager blackboardManager = ak_SvLocator.FindThrow<IBlackboardManager>();
      ILoggerFactory loggerFactory = ak_SvLocator.FindThrow<ILoggerFactory>();
      IEventBroker eventBroker = ak_SvLocator.FindThrow<IEventBroker>();
      _watchdog = ak_SvLocator.FindThrow<IWatchdog>();
      _sessionInformationManager = new SessionInformationManager(ak_SvLocator.FindThrow<ILogManager>(), ak_SvLocator.FindThrow<SessionEventStorage>(), ak_SvLocator.FindThrow<IStatisticsManager>());
      _log = loggerFactory.Create(StringLookup.Get(-1482048594));
      // If the MonitoredApps configuration element is missing, the null-conditional passes null as
      // the application list.
      _appTracker = new k_AppTracker(
        eventBroker,
        loggerFactory,
        blackboardManager,
        ak_SvLocator.FindThrow<IWatchdog>(),
        ak_SvLocator.FindThrow<IScheduler>(),
        ak_SvLocator.FindThrow<ILogManager>(),
        _sessionInformationManager,
        ak_SvLocator.FindThrow<IProcessHelper>(),
        ak_SvLocator.FindThrow<IOsHelper>(),
        ak_SvLocator.FindThrow<ITerminalSessionHelper>(),
        ak_SvLocator.GetConfigurationElement<Monitoring.k_MonitoredAppsConfiguration>(Machine.MainConfigurationName, "MonitoredApps")?.Applications);
      // Every subscription and registration made from here on is undone in Dispose, so any new one
      // needs a matching removal there.
      _sessionInformationManager.UserEvent += OnUserEvent;
      _serviceLocator.FindThrow<IMaintenanceScreenManager>().ActiveStateChanged += OnMaintenanceScreenActiveStateChanged;
      _appTracker.StartAbnormalTerminationTracking();
      // Only the IAppTracker registration result is logged. The ISessionInformation registration
      // result on the next line is discarded.
      bool registered = _serviceLocator.TryRegister<IAppTracker>(_appTracker);
      _serviceLocator.TryRegister<ISessionInformation>(_sessionInformationManager);
      eventBroker.AddHandler(StringLookup.Get(-1482048630), OnAppStatesRequested);
      _log.Info(StringLookup.Get(-1482048616), registered);
    }

    private void OnMaintenanceScreenActiveStateChanged(bool active)
    {
      // The event is not tied to a user, so an empty user name is sent.
      e_SystemActivityEvent activityEvent = active ? e_SystemActivityEvent.MaintenanceScreenActivated : e_SystemActivityEvent.MaintenanceScreenDeactivated;
      _sessionInformationManager.SendSessionInformation(string.Empty, activityEvent);
    }

    /// <inheritdoc />
    public void Dispose()
    {
      // Makes a second Dispose, or a Dispose without Initialize, a no-op.
      if (_serviceLocator is null)
      {
        return;
      }

      // This handler is unsubscribed before _sessionInformationManager is set to null below,
      // because the handler dereferences that field.
      _serviceLocator.FindThrow<IMaintenanceScreenManager>().ActiveStateChanged -= OnMaintenanceScreenActiveStateChanged;
      _serviceLocator.TryUnregister<IAppTracker>(_appTracker);
      _appTracker.StopAbnormalTerminationTracking();
      _appTracker.Dispose();
      _serviceLocator.TryUnregister<ISessionInformation>(_sessionInformationManager);
      _sessionInformationManager.UserEvent -= OnUserEvent;
      _sessionInformationManager.Dispose();
      _sessionInformationManager = null;
      _serviceLocator.FindThrow<IEventBroker>().RemoveHandler(StringLookup.Get(-1482048630), OnAppStatesRequested);
      // Cleared only after the event broker has been resolved through it on the line above.
      _serviceLocator = null;
      _log.Info(StringLookup.Get(-1482048522));
    }

    /// <inheritdoc />
    public object FindService(Type ak_Type)
    {
      // Only IAppTracker is served here. Any other type, including ISessionInformation, gives
      // null.
      if (ak_Type == typeof(IAppTracker))
      {
        return _appTracker;
      }

      return null;
    }

    private void OnUserEvent((string, e_SystemActivityEvent) userEvent)
    {
      (string userName, e_SystemActivityEvent activity) = userEvent;
      // All other activity types are ignored.
      if (activity == e_SystemActivityEvent.UserLogon || activity == e_SystemActivityEvent.UserLogoff)
      {
        if (_appTracker != null && userName != null)
        {
          e_SystemActivityEvent appEvent = activity == e_SystemActivityEvent.UserLogon ? e_SystemActivityEvent.AppUserLogon : e_SystemActivityEvent.AppUserLogoff;
          // For example, a logon while two applications are running with ScrSvrForUsage set sends
          // two AppUserLogon events, one per application.
          foreach (IApplicationInfo info in _appTracker.GetAllInfos().Where(x => x.ScrSvrForUsage && x.State == e_ApplicationState.Running))
          {
            _log.Info(StringLookup.Get(-1482048570), appEvent, info.UniqueName, activity);
            _sessionInformationManager.SendAppEvent(info.UniqueName, appEvent);
          }
        }
      }
    }

    private void OnAppStatesRequested(object sender, EventArgs e)
    {
      // Rules in the Unknown state are skipped. Running maps to AppRunning, and every other known
      // state maps to AppStopped.
      foreach (IRule rule in _watchdog.Rules.Where(x => x.SendSessionCommands && x.State != e_RuleState.Unknown))
      {
        e_SystemActivityEvent appEvent = rule.State == e_RuleState.Running ? e_SystemActivityEvent.AppRunning : e_SystemActivityEvent.AppStopped;
        _log.Info(StringLookup.Get(-1482048748), appEvent, rule.ApplicationName);
        _sessionInformationManager.SendAppEvent(rule.ApplicationName, appEvent);
      }
    }
  }
}
