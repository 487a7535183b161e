using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
	/// <summary>
	/// A torrent to download (the server puts its tasks on the blackboard, StC.TorrentManager.Torrents):
	/// the .torrent file's bytes, the folder its files go to (below the manager's save path when
	/// relative), whether it is to run, whether files there may be overwritten and whether the folder
	/// is kept to the torrent's files (Sync: other files removed, longer ones cut).
	/// </summary>
	[Serializable, DataContract(Name = "TorrentTask")]
	public class k_TorrentTask : ICloneable
	{
		public k_TorrentTask()
		{
		}

		public k_TorrentTask(k_TorrentTask ak_Task)
		{
			TorrentBytes = ak_Task.TorrentBytes;
			DownloadDir = ak_Task.DownloadDir;
			IsRunning = ak_Task.IsRunning;
			Overwrite = ak_Task.Overwrite;
			Sync = ak_Task.Sync;
		}

		[DataMember] public byte[] TorrentBytes { get; set; }
		[DataMember] public string DownloadDir { get; set; }
		[DataMember] public bool IsRunning { get; set; }
		[DataMember] public bool Overwrite { get; set; }
		[DataMember] public bool Sync { get; set; }

		public object Clone() => new k_TorrentTask(this);
	}
}
