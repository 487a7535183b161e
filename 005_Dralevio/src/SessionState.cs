using System.Text.Json;
using NLog;

/// <summary>
/// Holds the bytes downloaded, two state flags and an error text.
/// </summary>
internal sealed class SessionState
{
  private long _bytesDownloaded;
  private bool _isComplete;
  private bool _isFailed;
  private string? _error;

  /// <summary>
  /// Initializes a new instance of the <see cref="SessionState"/> class.
  /// </summary>
  public SessionState(long bytesDownloaded, bool isComplete, bool isFailed)
  {
    SetBytesDownloaded(bytesDownloaded);
    SetIsComplete(isComplete);
    SetIsFailed(isFailed);
    SetError(null);
  }

  /// <summary>
  ///   Gets the bytes downloaded.
  /// </summary>
  public long GetBytesDownloaded()
  {
    return _bytesDownloaded;
  }

  /// <summary>
  ///   Sets the bytes downloaded.
  /// </summary>
  public void SetBytesDownloaded(long value)
  {
    _bytesDownloaded = value;
  }

  /// <summary>
  ///   Gets a value indicating whether the download is complete.
  /// </summary>
  public bool GetIsComplete()
  {
    return _isComplete;
  }

  /// <summary>
  ///   Sets a value indicating whether the download is complete.
  /// </summary>
  public void SetIsComplete(bool value)
  {
    _isComplete = value;
  }

  /// <summary>
  ///   Gets a value indicating whether the download failed.
  /// </summary>
  public bool GetIsFailed()
  {
    return _isFailed;
  }

  /// <summary>
  ///   Sets a value indicating whether the download failed.
  /// </summary>
  public void SetIsFailed(bool value)
  {
    _isFailed = value;
  }

  /// <summary>
  ///   Gets the error text.
  /// </summary>
  public string? GetError()
  {
    return _error;
  }

  /// <summary>
  ///   Sets the error text.
  /// </summary>
  public void SetError(string? value)
  {
    _error = value;
  }
}
