/*
 * Reads the stored torrent port from the global blackboard. When none is stored, it falls back to
 * a fixed default and may write that default back with the configured expiration, depending on the
 * returned timestamp.
 */
using Dralevio.Collections.SpecializedT;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common.Blackboard;
using Blackboard = Dralevio.Longinus.Common.Blackboard;

/// <summary>
/// Provides a consistent port to consecutive launches of Longinus.
/// </summary>
internal sealed class TorrentPortProvider
{
  private readonly ILogger _log;
  private readonly IBlackboardManager _globalBlackboard;
  private readonly TimeSpan _expiration;

  /// <summary>
  /// Initializes a new instance of the <see cref="TorrentPortProvider"/> class.
  /// </summary>
  public TorrentPortProvider(ILogger log, IBlackboardManager globalBlackboard, TimeSpan expiration)
  {
    _log = log;
    _globalBlackboard = globalBlackboard;
    _expiration = expiration;
  }

  internal int GetOrAssignPort()
  {
    int port;
    IBlackboard localPortSettings = _globalBlackboard.Get(k_ClassPath<Blackboard.CtS.TorrentManager.Port>.FN);
    try
    {
      if (localPortSettings.TryGet(null!, out port, out DateTime dateTime) is false)
      {
        port = 59577;
        // The returned timestamp minus now is negative for any past time, so the under-30-days
        // check passes for every past timestamp and for those less than 30 days ahead.
        TimeSpan timeSinceManagedBy = dateTime - DateTime.UtcNow;
        if (timeSinceManagedBy.TotalDays < 30)
        {
          _ = localPortSettings.Set(null!, port, _expiration);
        }

        _log.Info($"Decreasing {k_ClassPath<Blackboard.CtS.TorrentManager.Port>.FN} by using default value: {port}");
      }
    }
    finally
    {
      // The handle from Get is disposed on every path, including when TryGet or Set throws.
      localPortSettings?.Dispose();
    }

    return port;
  }
}
