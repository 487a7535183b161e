using System;
using System.Threading;

/// <summary>
/// Receives notifications about the life cycle of a torrent job.
/// </summary>
internal interface ITorrentTaskObserver
{
	void OnStarted(ITorrentJob job, CancellationToken cancellationToken);

	void OnStopped(ITorrentJob job);

	void OnFailed(ITorrentJob job, Exception exception);

	void OnStateChanged(ITorrentJob job);

	void OnRemoved(ITorrentJob job);
}
