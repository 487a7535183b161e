/*
 * Argument exception whose message appends the torrent's info hash to a fixed text.
 */
using System;

namespace Dralevio.Longinus.Client.Torrent
{
    public class k_TorrentNotFoundException : ArgumentException
    {
        public k_TorrentNotFoundException(string as_InfoHash64)
            : base("Torrent not found. Info hash: " + as_InfoHash64)
        {
        }
    }
}
