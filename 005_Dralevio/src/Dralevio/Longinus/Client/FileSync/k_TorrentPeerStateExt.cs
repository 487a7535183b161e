/*
 * Stores a peer's failed flag in its TorrentState string as the name of TorrentState.Error.
 * Clearing the flag always writes Downloading; it does not restore any earlier state.
 */
using MonoTorrent.Common;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.FileSync
{
    public static class k_TorrentPeerStateExt
    {
        public static bool IsFailed(this k_TorrentPeerState state)
        {
            return state.TorrentState == TorrentState.Error.ToString();
        }

        public static void SetFailed(this k_TorrentPeerState state, bool failed)
        {
            state.TorrentState = failed ? TorrentState.Error.ToString() : TorrentState.Downloading.ToString();
        }
    }
}
