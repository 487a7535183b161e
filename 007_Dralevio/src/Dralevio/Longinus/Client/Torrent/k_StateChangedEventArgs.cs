/*
 * Event data carrying a torrent task together with its previous and current peer state.
 */
using System;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
	public class k_StateChangedEventArgs : EventArgs
	{
		public k_TorrentPeerState CurrentState { get; set; }
		public k_TorrentPeerState OldState { get; set; }
		public k_TorrentTask Task { get; set; }
	}
}
