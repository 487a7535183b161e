/*
 * Keeps a location watcher running while local blackboard settings ask for position updates or
 * logging, and polls it on the scheduler. The constructor applies the settings once and then
 * reruns the same setup on every configuration change. That setup reads the values with defaults,
 * clamps the interval, and then either restarts the watcher and replaces the periodic poll, or
 * stops both. Each poll compares the fetched coordinates with the last accepted ones. A move
 * beyond the protection delta is logged and published to the blackboard, while smaller drift is
 * only logged once the tolerance timeout has passed.
 */
using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common.Blackboard;
using SiteKiosk.Remote.Client.SiteKiosk;
using Blackboard = Dralevio.Longinus.Common.Blackboard;

internal sealed class GeolocationTracker : IDisposable
{
  private static readonly ILogger s_log = LoggerFactory.Default.Create(nameof(GeolocationTracker));

  private readonly IScheduler _scheduler;

  private IGeoCoordinateWatcher? _geoCoordinateWatcher;
  private ISchedulerEvent? _periodicEvent;
  private DateTime _lastUpdateOnServer;
  /// <summary>
  /// Set to 100 update intervals, so at the minimum interval of 120 seconds a device that barely
  /// moves is logged again after 12,000 seconds.
  /// </summary>
  private TimeSpan _timeoutForToleratingSmallChanges;

  private readonly IBlackboardManager _blackboardForLocalState;
  private readonly ILogManager _logManager;

  private bool _updateLastPosition;
  private bool _logging;
  private int _updateIntervalInSeconds;

  /// <summary>
  /// Null until the first successful poll, so that poll always takes the large-move branch and
  /// becomes the reference point.
  /// </summary>
  private k_GeoAddress? _lastPosition;
  private float _protectionDelta = 0.00005f; // 0,00005 is about 4 meters

  /// <summary>
  /// Initializes a new instance of the <see cref="GeolocationTracker"/> class.
  /// </summary>
  /// <param name="schedule">The <see cref="IScheduler"/> to use for task scheduling.</param>
  /// <param name="blackboardForLocalState">The manager of the blackboards for the local state.</param>
  /// <param name="logManager">The <see cref="ILogManager"/> used for logging.</param>
  /// <param name="geoCoordinateWatcher">The geographic locator to use.</param>
  public GeolocationTracker(IScheduler schedule, IBlackboardManager blackboardForLocalState, ILogManager logManager, IGeoCoordinateWatcher geoCoordinateWatcher)
  {
    Requires.NotNull(geoCoordinateWatcher);
    Requires.NotNull(schedule);
    Requires.NotNull(blackboardForLocalState);
    Requires.NotNull(logManager);

    _scheduler = schedule;
    _blackboardForLocalState = blackboardForLocalState;
    _logManager = logManager;
    _geoCoordinateWatcher = geoCoordinateWatcher;

    // The settings are applied before the handler is registered, so the tracker is configured even
    // if the blackboard never changes.
    RunConfigurationChanged();
    _blackboardForLocalState.AddChangeHandler(k_ClassPath<Blackboard.Local.Client.Geolocation>.FP, e_BlackboardChangeType.All, HandleCfgChanged);
  }

  private void RunConfigurationChanged()
  {
    if (!_blackboardForLocalState.TryGetValue(k_ClassPath<Blackboard.Local.Client.Geolocation.UpdateLastPosition>.FN, out _updateLastPosition))
    {
      _updateLastPosition = false;
    }

    if (!_blackboardForLocalState.TryGetValue(k_ClassPath<Blackboard.Local.Client.Geolocation.Logging>.FN, out _logging))
    {
      _logging = false;
    }

    if (!_blackboardForLocalState.TryGetValue(k_ClassPath<Blackboard.Local.Client.Geolocation.UpdateIntervalInSeconds>.FN, out _updateIntervalInSeconds))
    {
      _updateIntervalInSeconds = 120;
    }

    if (!_blackboardForLocalState.TryGetValue(k_ClassPath<Blackboard.Local.Client.Geolocation.ProtectionDelta>.FN, out _protectionDelta))
    {
      _protectionDelta = 0.00005F;
    }

    // The clamp runs after the defaults are applied, so a configured value of 30 becomes 120
    // seconds, while larger values pass through unchanged.
    _updateIntervalInSeconds = Math.Max(120, _updateIntervalInSeconds);
    _timeoutForToleratingSmallChanges = TimeSpan.FromSeconds(_updateIntervalInSeconds * 100);

    s_log.Info($"{nameof(_updateLastPosition)}: {_updateLastPosition}, {nameof(_logging)}: {_logging} {nameof(_updateIntervalInSeconds)}: {_updateIntervalInSeconds}, {nameof(_protectionDelta)}: {_protectionDelta}");

    if (_updateLastPosition == true || _logging == true)
    {
      StartGeoLocation();
      // Removing the old event before adding the new one keeps a configuration change from leaving
      // two polls running.
      if (_periodicEvent is not null) // When there is already an event scheduled
      {
        _scheduler.RemoveEvent(_periodicEvent);
      }

      // The first poll runs two minutes after scheduling and then once per interval. A failed
      // fetch returns without touching the stored position or timer.
      _periodicEvent = _scheduler.AddPeriodicEvent(_ =>
      {
        if (!_geoCoordinateWatcher!.TryGetCurrentLocation(out k_GeoAddress c_GeoAddress))
        {
          s_log.Trace($"Fetching location is not possible currently.");
          return;
        }

        s_log.Trace($"Fetching was successful: lat = {c_GeoAddress.Latitude}, lon = {c_GeoAddress.Longitude}");

        // Either axis alone can trigger the branch. With the default delta, a latitude change of
        // 0.0001 is accepted and one of 0.00003 is not.
        if (_lastPosition == null || Math.Abs(_lastPosition.Latitude - c_GeoAddress.Latitude) > _protectionDelta || Math.Abs(_lastPosition.Longitude - c_GeoAddress.Longitude) > _protectionDelta)
        {
          _lastUpdateOnServer = DateTime.UtcNow;

          WriteLog(c_GeoAddress);

          _lastPosition = c_GeoAddress;

          UpdateOfLastPosition(_lastPosition);
        }
        else
        {
          // A few small changes in position are ok. But we don't want them within a bigger timeframe.
          if ((DateTime.UtcNow - _lastUpdateOnServer) > _timeoutForToleratingSmallChanges)
          {
            // Small drift does not replace the last position or publish it, so the reference point
            // stays where the last large move left it.
            _lastUpdateOnServer = DateTime.UtcNow;
            WriteLog(c_GeoAddress);
          }
        }
      }, null, DateTime.UtcNow.AddMinutes(2), TimeSpan.FromSeconds(_updateIntervalInSeconds));
    }
    else
    {
      StopGeoLocation();
    }
  }

  private void StartGeoLocation()
  {
    s_log.Info("Starting Geolocation");
    // A failed start is only logged, and the caller still schedules the poll against the watcher.
    if (!_geoCoordinateWatcher!.Start())
    {
      s_log.Warn($"GeoCoordinate could not be started.");
      return;
    }

    s_log.Info("Starting Geolocation done");
  }

  private void StopGeoLocation()
  {
    s_log.Info("Stopping Geolocation");

    if (_periodicEvent is not null)
    {
      _scheduler.RemoveEvent(_periodicEvent);
      _periodicEvent = null;
    }

    _geoCoordinateWatcher?.Stop();
  }

  private void UpdateOfLastPosition(k_GeoAddress position)
  {
    Requires.NotNull(position);
    // Called after every large move, but it only publishes when updates are enabled; with logging
    // alone the blackboard is left as it is.
    if (!_updateLastPosition)
    {
      return;
    }

    s_log.Trace($"Updating position");

    if (!string.IsNullOrEmpty(position.City))
    {
      s_log.Debug($"Position of device: {position.Country}, {position.PostalCode}, {position.City}, {position.Street}");
    }
    else
    {
      s_log.Debug($"Position of device -> unable to determine, serialized empty");
    }

    _ = _blackboardForLocalState.CmpNSetValue(k_ClassPath<Blackboard.CtS.GeoLocation>.FN, position.ToJson());
  }

  private void WriteLog(k_GeoAddress position)
  {
    if (!_logging)
    {
      return;
    }

    // Invariant formatting keeps the decimal point in the coordinates whatever the machine
    // culture.
    string messageString = FormattableString.Invariant($"{position.Latitude}; {position.Longitude}; Position has been fetched from Windows Location Manager and is updated on the server.");
    _logManager.Notification(1022, "11", messageString, null);
  }

  private void HandleCfgChanged(int blackboardId, string clsPath, e_BlackboardChangeType whatChanged, string key, r_Expirable? valueOld, r_Expirable? valueNew)
  {
    s_log.Info("GeolocationConfiguration changed");
    RunConfigurationChanged();
  }

  public void Dispose()
  {
    // Unregistering first keeps a late configuration change from restarting the watcher after it
    // has been stopped.
    _blackboardForLocalState.RemoveChangeHandler(HandleCfgChanged);
    StopGeoLocation();
  }
}
