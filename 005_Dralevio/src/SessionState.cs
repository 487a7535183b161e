using System.Text.Json;
using NLog;

/// <summary>
/// Holds a timestamp, two state flags and a label.
/// </summary>
internal sealed class SessionState
{
  private long _downloadId;
  private bool _isRunning;
  private bool _isProtected;
  private string? _downloadDirectory;

  /// <summary>
  /// Initializes a new instance of the <see cref="SessionState"/> class.
  /// </summary>
  public SessionState(long id, bool isRunning, bool isProtected)
  {
    SetTimestamp(id);
    SetIsActive(isRunning);
    SetIsPaused(isProtected);
    SetLabel(null);
  }

  /// <summary>
  ///   Gets the timestamp.
  /// </summary>
  public long GetTimestamp()
  {
    return _downloadId;
  }

  /// <summary>
  ///   Sets the timestamp.
  /// </summary>
  public void SetTimestamp(long value)
  {
    _downloadId = value;
  }

  /// <summary>
  ///   Gets a value indicating whether the state is active.
  /// </summary>
  public bool GetIsActive()
  {
    return _isRunning;
  }

  /// <summary>
  ///   Sets a value indicating whether the state is active.
  /// </summary>
  public void SetIsActive(bool value)
  {
    _isRunning = value;
  }

  /// <summary>
  ///   Gets a value indicating whether the state is paused.
  /// </summary>
  public bool GetIsPaused()
  {
    return _isProtected;
  }

  /// <summary>
  ///   Sets a value indicating whether the state is paused.
  /// </summary>
  public void SetIsPaused(bool value)
  {
    _isProtected = value;
  }

  /// <summary>
  ///   Gets the label.
  /// </summary>
  public string? GetLabel()
  {
    return _downloadDirectory;
  }

  /// <summary>
  ///   Sets the label.
  /// </summary>
  public void SetLabel(string? value)
  {
    _downloadDirectory = value;
  }
}
