// Stand-in for the torrent engine (ITorrentClient, k_TorrentClient: a peer-to-peer engine over
// MonoTorrent, not in the first commit and not served), compiled into the client library. It keeps
// the torrents the manager adds with their folders and reports their states; it connects to no
// peer and downloads nothing. Starting a torrent checks its files in the folder against the
// metainfo, as an engine does before it downloads: a file counts as present when it has the
// torrent's length (and its MD5 sum, where the torrent gives one). A started torrent whose files
// are all present seeds; else it downloads, with the share present as its progress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Dralevio.Longinus.Client.FileSync;
using Dralevio.Longinus.Common.Torrent;
using MonoTorrent.Common;

namespace Dralevio.Longinus.Client.Torrent
{
	/// <summary>The torrent engine: torrents by info hash (Base64).</summary>
	public interface ITorrentClient : IDisposable
	{
		string PeerId { get; }
		int NetworkPort { get; }
		IEnumerable<k_TorrentPeerState> State { get; }
		void AddTorrent(byte[] ak_TorrentBytes, string as_DownloadDir);
		void RemoveTorrent(string as_InfoHash64);
		void StartTorrent(string as_InfoHash64);
		void StopTorrent(string as_InfoHash64);
		void AddPeers(string as_Locator, List<KeyValuePair<string, Uri>> ak_Peers);
	}

	public sealed class k_TorrentClient : ITorrentClient
	{
		private readonly Dictionary<string, (MonoTorrent.Common.Torrent Torrent, string Folder, k_TorrentPeerState State)> mk_Torrents = new Dictionary<string, (MonoTorrent.Common.Torrent, string, k_TorrentPeerState)>();

		/// <summary>The end point peers would reach it at; the options of the engine are not used here.</summary>
		public k_TorrentClient(IPEndPoint ak_EndPoint, bool ab_Option1, bool ab_Option2, bool ab_Option3)
		{
			NetworkPort = ak_EndPoint.Port;
			var lk_Random = new Random();
			PeerId = "-DR0100-" + new string(Enumerable.Range(0, 12).Select(_ => (char)('a' + lk_Random.Next(26))).ToArray());
		}

		public string PeerId { get; }

		public int NetworkPort { get; }

		public IEnumerable<k_TorrentPeerState> State
		{
			get
			{
				lock (mk_Torrents)
					return mk_Torrents.Values.Select(t => new k_TorrentPeerState { InfoHash64 = t.State.InfoHash64, Name = t.State.Name, TorrentState = t.State.TorrentState, Progress = t.State.Progress, Complete = t.State.Complete }).ToList();
			}
		}

		public void AddTorrent(byte[] ak_TorrentBytes, string as_DownloadDir)
		{
			MonoTorrent.Common.Torrent lk_Torrent = MonoTorrent.Common.Torrent.Load(ak_TorrentBytes);
			string ls_Hash = Convert.ToBase64String(lk_Torrent.InfoHash.ToArray());
			lock (mk_Torrents)
			{
				if (mk_Torrents.ContainsKey(ls_Hash))
					throw new InvalidOperationException("The torrent " + ls_Hash + " was added already.");
				mk_Torrents[ls_Hash] = (lk_Torrent, as_DownloadDir, new k_TorrentPeerState { InfoHash64 = ls_Hash, Name = lk_Torrent.Name, TorrentState = TorrentState.Stopped.ToString() });
			}
		}

		public void RemoveTorrent(string as_InfoHash64)
		{
			lock (mk_Torrents)
				mk_Torrents.Remove(as_InfoHash64);
		}

		public void StartTorrent(string as_InfoHash64)
		{
			var (lk_Torrent, ls_Folder, lk_State) = Find(as_InfoHash64);
			long ll_Present = lk_Torrent.Files.Where(f => IsPresent(f, new FileInfo(Path.Combine(ls_Folder, f.Path)))).Sum(f => f.Length);
			long ll_Total = lk_Torrent.Files.Sum(f => f.Length);
			lock (mk_Torrents)
			{
				lk_State.Complete = ll_Present == ll_Total;
				lk_State.Progress = ll_Total == 0 ? 1 : (double)ll_Present / ll_Total;
				lk_State.TorrentState = (lk_State.Complete ? TorrentState.Seeding : TorrentState.Downloading).ToString();
			}
		}

		public void StopTorrent(string as_InfoHash64)
		{
			k_TorrentPeerState lk_State = Find(as_InfoHash64).State;
			lock (mk_Torrents)
				lk_State.TorrentState = TorrentState.Stopped.ToString();
		}

		/// <summary>The peers the server names; this engine connects to none.</summary>
		public void AddPeers(string as_Locator, List<KeyValuePair<string, Uri>> ak_Peers)
		{
		}

		public void Dispose()
		{
			lock (mk_Torrents)
				mk_Torrents.Clear();
		}

		private (MonoTorrent.Common.Torrent Torrent, string Folder, k_TorrentPeerState State) Find(string as_InfoHash64)
		{
			lock (mk_Torrents)
				return mk_Torrents.TryGetValue(as_InfoHash64, out var lk_Torrent) ? lk_Torrent : throw new ArgumentOutOfRangeException(nameof(as_InfoHash64), "No torrent " + as_InfoHash64 + ".");
		}

		private static bool IsPresent(TorrentFile ak_File, FileInfo ak_Local) =>
			ak_Local.Exists && (ak_File.MD5 == null ? ak_Local.Length == ak_File.Length : ak_File.CheckMd5(ak_Local, CancellationToken.None));
	}
}
