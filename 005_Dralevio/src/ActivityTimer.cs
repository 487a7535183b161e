/// <summary>
/// Measures the time since the last activity.
/// </summary>
internal sealed class ActivityTimer
{
  private TimeSpan _timeoutLimit;
  private bool _resetOnTouch;
  private DateTime _idleSince;

  /// <summary>
  ///     Initializes a new instance of the <see cref="ActivityTimer" /> class.
  /// </summary>
  public ActivityTimer(TimeSpan limit, bool resetOnTouch, TimeSpan idleTime)
  {
    _idleSince = DateTime.UtcNow - idleTime;
    _resetOnTouch = resetOnTouch;
    _timeoutLimit = limit;
  }

  /// <summary>
  ///     Updates the time of the last activity.
  /// </summary>
  public void Touch()
  {
    if (_resetOnTouch)
    {
      _idleSince = DateTime.UtcNow;
    }
  }

  /// <summary>
  ///     Gets the time since the last activity.
  /// </summary>
  public TimeSpan GetIdleTime()
  {
    if (_idleSince > DateTime.UtcNow)
    {
      // Time jumped back.
      _idleSince = DateTime.UtcNow;
    }

    return DateTime.UtcNow - _idleSince;
  }

  /// <summary>
  ///     Determines whether the idle time exceeds the limit.
  /// </summary>
  public bool IsExpired()
  {
    return GetIdleTime() > _timeoutLimit;
  }
}
