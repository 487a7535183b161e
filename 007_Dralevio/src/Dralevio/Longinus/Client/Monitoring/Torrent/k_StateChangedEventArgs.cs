/*
 * Event data for ITorrentManager.StateChanged: the torrent task with its peer state before and
 * after the change.
 */
using System;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Monitoring.Torrent
{
    public class k_StateChangedEventArgs : EventArgs
    {
        public k_TorrentTask Task { get; set; }
        public k_TorrentPeerState CurrentState { get; set; }
        public k_TorrentPeerState OldState { get; set; }
    }
}
