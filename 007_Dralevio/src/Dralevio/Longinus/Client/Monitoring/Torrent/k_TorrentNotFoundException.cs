/*
 * ArgumentException whose message carries the info hash of a torrent that was not found.
 */
using System;

namespace Dralevio.Longinus.Client.Monitoring.Torrent
{
    public class k_TorrentNotFoundException : ArgumentException
    {
        public k_TorrentNotFoundException( string as_InfoHash64 )
            : base( "Torrent not found. Info hash: " + as_InfoHash64 )
        { }
    }
}
