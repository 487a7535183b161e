using Dralevio.Longinus.Common.Torrent;

/// <summary>
/// A single torrent download job.
/// </summary>
internal interface ITorrentJob
{
	byte[] GetData();

	void Initialize(k_TorrentTask task, string path, ITorrentTaskObserver observer, WebDavConfig webDavConfig);

	string GetName();

	SessionState GetState();

	void Start();

	void Stop();

	k_TorrentTask GetTask();
}
