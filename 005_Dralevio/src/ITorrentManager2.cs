/*
 * Declares per-id control of torrent tasks: adding with a path and wait handle, reading task and
 * session state, starting, stopping, removing, and state-change listeners.
 */
using System;
using System.Threading;
using Dralevio.Longinus.Common.Torrent;

/// <summary>
/// Manages torrent tasks by their identifier.
/// </summary>
internal interface ITorrentManager2
{
	void Add(k_TorrentTask task, string path, EventWaitHandle waitHandle);

	k_TorrentTask GetTask(string id);

	SessionState GetState(string id);

	void Remove(string id);

	void Start(string id, EventWaitHandle waitHandle);

	void AddStateListener(Action<ITorrentManager2, k_TorrentTask, SessionState> listener);

	void RemoveStateListener(Action<ITorrentManager2, k_TorrentTask, SessionState> listener);

	void Stop(string id);
}
