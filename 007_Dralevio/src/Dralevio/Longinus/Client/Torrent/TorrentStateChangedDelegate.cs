/*
 * Callback signature receiving a torrent task with its old and current state.
 */
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
	public delegate void TorrentStateChangedDelegate(k_TorrentTask ak_Task, k_TorrentPeerState ak_OldState, k_TorrentPeerState ak_CurrentState);
}
