using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
	/// <summary>
	/// The state of a torrent as its engine reports it, sent to the server (CtS.TorrentManager.Torrents):
	/// its info hash (Base64), name, state (a TorrentState name), the share of its data at hand (0 to 1),
	/// whether all of it is, and the last tracker contact. Equal states hold the same values.
	/// </summary>
	[Serializable, DataContract(Name = "TorrentPeerState")]
	public class k_TorrentPeerState
	{
		[DataMember] public string InfoHash64 { get; set; }
		[DataMember] public string Name { get; set; }
		[DataMember] public string TorrentState { get; set; }
		[DataMember] public double Progress { get; set; }
		[DataMember] public bool Complete { get; set; }
		[DataMember] public DateTime LastTrackerUpdate { get; set; }

		public override bool Equals(object ak_Other) => ak_Other is k_TorrentPeerState lk_Other && lk_Other.InfoHash64 == InfoHash64 && lk_Other.Name == Name
			&& lk_Other.TorrentState == TorrentState && lk_Other.Progress == Progress && lk_Other.Complete == Complete && lk_Other.LastTrackerUpdate == LastTrackerUpdate;

		public override int GetHashCode() => (InfoHash64 ?? string.Empty).GetHashCode();
	}

	/// <summary>A peer the server names for a torrent: its id, addresses and port.</summary>
	[Serializable, DataContract(Name = "TorrentPeerInfo")]
	public class k_TorrentPeerInfo
	{
		[DataMember] public string PeerId { get; set; }
		[DataMember] public string RemoteIP { get; set; }
		[DataMember] public string LocalIP { get; set; }
		[DataMember] public string IPv6Address { get; set; }
		[DataMember] public int Port { get; set; }
	}
}
