/*
 * Manages torrent tasks keyed by an info hash string: add, get, remove, start, stop, query peer
 * state and change the download path. Add and Start take an EventWaitHandle for aborting. Remove,
 * Start and Stop report success as bool, and state transitions are raised through StateChanged
 * with the old and new k_TorrentPeerState.
 */
using Dralevio.Longinus.Common.Torrent;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dralevio.Longinus.Client.Monitoring.Torrent
{
    public delegate void TorrentStateChangedDelegate( k_TorrentTask ak_Task, k_TorrentPeerState ak_OldState, k_TorrentPeerState ak_CurrentState );

    public interface ITorrentManager
    {
        event EventHandler<k_StateChangedEventArgs> StateChanged;

        int NetworkPort { get; }
        IEnumerable<k_TorrentTask> Tasks { get; }

        void Add( k_TorrentTask ak_NewTask, EventWaitHandle abortEvent );
        void ChangeDownloadPath( string as_InfoHash64, string as_NewDownloadPath );
        k_TorrentTask Get( string as_InfoHash64 );
        k_TorrentPeerState GetState( string as_InfoHash64 );
        bool Remove( string as_InfoHash64 );
        bool Start( string as_InfoHash64, EventWaitHandle abortEvent );
        bool Stop( string as_InfoHash64 );
    }

}
