namespace Dralevio.Longinus.Common
{
	public static class Constants
	{
		// The torrent manager's task store (TorrentTaskStore) keeps each task under its info hash in
		// its own part of the blackboard, Local.TorrentManager.Torrents; below that part's prefix the
		// index and torrent-info domains are the keys themselves.
		public const string BlackboardIndexingDomain = "";
		public const string BlackboardTorrentInfoDomain = "";
	}
}
