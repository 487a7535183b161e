/*
 * Adapts an underlying torrent manager to ITorrentManager2. It records the info hash of each
 * torrent added through this proxy, so that Dispose removes exactly those torrents. State changes
 * from the underlying manager are forwarded to registered listeners as SessionState values built
 * from bytes downloaded, completion and failure. _controlledHashes doubles as the disposed flag:
 * it is null after Dispose, and the guarded methods then throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dralevio.Longinus.Client.FileSync;
using Dralevio.Longinus.Client.Torrent;
using Dralevio.Longinus.Common.Torrent;

internal sealed class TorrentManagerProxy : ITorrentManager2, IDisposable
{
  private Dralevio.Longinus.Client.Torrent.ITorrentManager _torrentManager;
  /// <summary>
  /// Private, so listeners are attached only through AddStateListener and RemoveStateListener.
  /// </summary>
  private event Action<ITorrentManager2, k_TorrentTask, SessionState>? StateChanged;
  private List<string>? _controlledHashes = new();

  public TorrentManagerProxy(Dralevio.Longinus.Client.Torrent.ITorrentManager torrentManager)
  {
    _torrentManager = torrentManager ?? throw new ArgumentNullException(nameof(torrentManager));
    // Stays subscribed for the proxy's lifetime and is detached in Dispose.
    _torrentManager.StateChanged += OnManagerStateChanged;
  }

  public void AddStateListener(Action<ITorrentManager2, k_TorrentTask, SessionState> listener)
  {
    StateChanged += listener;
  }

  public void RemoveStateListener(Action<ITorrentManager2, k_TorrentTask, SessionState> listener)
  {
    StateChanged -= listener;
  }

  public void Dispose()
  {
    if (_controlledHashes is null)
    {
      // A second Dispose throws rather than returning quietly.
      throw new ObjectDisposedException(nameof(TorrentManagerProxy));
    }

    _torrentManager.StateChanged -= OnManagerStateChanged;

    foreach(string hash in _controlledHashes)
    {
      // Only torrents added through this proxy are removed. Other entries in the underlying
      // manager are left alone.
      _torrentManager.Remove(hash);
    }

    _controlledHashes = null;
    StateChanged = null;
  }

  public void Stop(string hash)
  {
    if (_controlledHashes is null)
    {
      throw new ObjectDisposedException(nameof(TorrentManagerProxy));
    }

    _torrentManager.Stop(hash);
  }

  public void Remove(string hash)
  {
    _torrentManager.Remove(hash);
    // Dropping the hash here stops Dispose from removing the torrent a second time.
    _controlledHashes!.Remove(hash);
  }

  public void Add(k_TorrentTask torrentTask, string targetDir, EventWaitHandle stateChangedEvent)
  {
    if (_controlledHashes is null)
    {
      throw new ObjectDisposedException(nameof(TorrentManagerProxy));
    }

    _torrentManager.Add(torrentTask, stateChangedEvent);
    // The hash is recorded only after the underlying Add returns. Adding the same task twice
    // records its hash twice, and List.Remove drops one copy at a time.
    _controlledHashes.Add(torrentTask.GetTorrentInfoHash64());
  }

  public SessionState? GetState(string hash)
  {
    if (_controlledHashes is null)
    {
      throw new ObjectDisposedException(nameof(TorrentManagerProxy));
    }

    Dralevio.Longinus.Common.Torrent.k_TorrentPeerState state = _torrentManager.GetState(hash);
    // When the underlying manager returns no state for the hash, this returns null.
    return state is null ? null : new SessionState(state.DataBytesDownloaded, state.Complete, state.IsFailed());
  }

  public void Start(string hash, EventWaitHandle stateChangedEvent)
  {
    if (_controlledHashes is null)
    {
      throw new ObjectDisposedException(nameof(TorrentManagerProxy));
    }

    _torrentManager.Start(hash, stateChangedEvent);
  }

  public k_TorrentTask GetTask(string hash)
  {
    if (_controlledHashes is null)
    {
      throw new ObjectDisposedException(nameof(TorrentManagerProxy));
    }

    return _torrentManager.Get(hash);
  }

  public void OnManagerStateChanged(object? sender, k_StateChangedEventArgs e)
  {
    // With no listeners, no SessionState is built.
    if (StateChanged is null)
    {
      return;
    }

    Dralevio.Longinus.Common.Torrent.k_TorrentPeerState state = e.CurrentState;
    StateChanged!.Invoke(this, e.Task, new SessionState(state.DataBytesDownloaded, state.Complete, state.IsFailed()));
  }
}
