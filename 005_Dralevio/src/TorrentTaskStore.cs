using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using NLog;
using Dralevio.Collections;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client.Torrent;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Torrent;

internal sealed class TorrentTaskStore
{
  private readonly IBlackboard _blackboard;
  private object _lockObject;

  private static Logger _log = LogManager.GetLogger("BlackboardBasedTorrentCollection");

  private static readonly TimeSpan s_maximumTimeInBlackboard = TimeSpan.FromDays(150);

  public TorrentTaskStore(IBlackboard blackboard)
  {
    if (blackboard is null)
    {
      throw new ArgumentNullException(nameof(blackboard));
    }

    _lockObject = new object();
    _blackboard = blackboard;

    // Removes the stored tasks that have a source assigned.
    foreach (var item in GetAllTasks().Where(x => x.Source != 0))
    {
      TorrentIndexRemove(item);
    }
  }

  /// <summary>
  /// Adds or updates a torrent.
  /// </summary>
  public void AddTask(k_SourceAssignedTask torrentInfo)
  {
    if (torrentInfo is null)
    {
      throw new ArgumentNullException(nameof(torrentInfo));
    }

    TorrentIndexerHashUpdate(torrentInfo);
  }

  /// <summary>
  /// Checks if a torrent exists in the system.
  /// </summary>
  public bool ContainsTask(string key)
  {
    return TryGetTask(key, out k_SourceAssignedTask _);
  }

  /// <summary>
  /// Gets the info of an existing torrent.
  /// </summary>
  public k_SourceAssignedTask this[string key]
  {
    get
    {
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("The key must not be null or empty.");
      }

      if (TryGetTask(key, out k_SourceAssignedTask task) is false)
      {
        throw new IndexOutOfRangeException("Unknown torrent: " + key);
      }

      return task;
    }
  }

  /// <summary>
  /// Removes a torrent.
  /// </summary>
  public void RemoveTask(string key)
  {
    if (string.IsNullOrEmpty(key))
    {
      throw new ArgumentException("The key must not be null or empty.");
    }

    var torrentInfo = this[key];
    TorrentIndexRemove(torrentInfo);
  }

  /// <summary>
  /// Gets all torrents.
  /// </summary>
  /// <returns>The enumerator of all torrents.</returns>
  public IEnumerable<k_SourceAssignedTask> GetAllTasks()
  {
    var result = new List<k_SourceAssignedTask>();
    try
    {
      foreach (KeyValuePair<string, r_Expirable> item in _blackboard.FindAll($"{Constants.BlackboardIndexingDomain}{Constants.BlackboardTorrentInfoDomain}.+"))
      {
        try
        {
          k_SourceAssignedTask torrent = (k_SourceAssignedTask)item.Value.Value!;
          result.Add(torrent);
        }
        catch
        {
          continue;
        }
      }
    }
    catch (Exception ex)
    {
      _log.Info(ex, "Error while enumerating torrents blackboard: " + ex.Message);

      _blackboard.RemoveAll($"{Constants.BlackboardIndexingDomain}{Constants.BlackboardTorrentInfoDomain}.+");
    }

    return result;
  }

  /// <summary>
  /// Tries to get the infos of an existing torrent.
  /// </summary>
  public bool TryGetTask(string key, out k_SourceAssignedTask task)
  {
    if (string.IsNullOrEmpty(key))
    {
      throw new ArgumentException("The key must not be null or empty.");
    }

    return _blackboard.TryGetValue(key, out task!);
  }

  /// <summary>
  /// Sets the torrent as running.
  /// </summary>
  public bool SetTaskRunning(string key, bool isRunning)
  {
    if (string.IsNullOrEmpty(key))
    {
      throw new ArgumentException("The key must not be null or empty.");
    }

    k_SourceAssignedTask torrentInfo = this[key];
    k_SourceAssignedTask? existingTorrent = GetAllTasks().FirstOrDefault(iv => iv.TorrentBytes.SequenceEqual(torrentInfo.TorrentBytes));

    if (existingTorrent is null)
    {
      throw new ArgumentException("Unknown torrent");
    }
    else
    {
      if (existingTorrent.IsRunning != isRunning)
      {
        existingTorrent.IsRunning = isRunning;

        TorrentIndexerHashUpdate(existingTorrent);

        return true; // return true that the status change, because the torrent was existing and the status changed.
      }
    }

    return false; // return false because the torrent was already in the requested state
  }

  private void TorrentIndexerHashUpdate(k_SourceAssignedTask torrentInfo)
  {
    if (torrentInfo is null)
    {
      throw new ArgumentNullException(nameof(torrentInfo));
    }

    lock (_lockObject)
    {
      _ = _blackboard.Set(torrentInfo.GetTorrentInfoHash64(), torrentInfo, s_maximumTimeInBlackboard);
    }
  }

  private void TorrentIndexRemove(k_TorrentTask task)
  {
    if (task is null)
    {
      throw new ArgumentNullException(nameof(task));
    }

    lock (_lockObject)
    {
      _ = _blackboard.Remove(task.GetTorrentInfoHash64());
    }
  }
}
