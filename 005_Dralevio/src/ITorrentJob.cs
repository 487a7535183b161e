using Dralevio.Longinus.Common.Torrent;

/// <summary>
/// A single torrent download job.
/// </summary>
internal interface ITorrentJob
{
	byte[] GetData();

	void Start(k_TorrentTask task, string path, ITorrentTaskObserver observer, WebDavConfig webDavConfig);

	string GetName();

	SessionState GetState();

	void Stop();

	void Remove();

	k_TorrentTask GetTask();
}
