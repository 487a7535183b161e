/*
 * Keeps a set of torrent tasks keyed by base64 info hash and runs at most one TorrentDownloader at
 * a time, writing to a WebDAV base URL. Public calls do their work inside delegates run with
 * _TaskLoop.QueueWait, and downloader callbacks queue follow-up work with _TaskLoop.Queue, so the
 * task map and _engine are handled from the loop. When the active downloader stops or fails,
 * onEngineChanged_sys releases it and starts the next running, unfinished, non-failed task. Job
 * state changes are mirrored into TorrentClientStateManager and then passed to StateChanged
 * listeners. When a job starts, its local download directory is checked against the torrent's MD5
 * sums, and files that fail are deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MonoTorrent.Common;
using Dralevio.Common;
using Dralevio.Common.Diagnostic;
using Dralevio.Collections.SpecializedT;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Threading;
using Dralevio.Longinus.Common.Torrent;
using Dralevio.Longinus.Client.FileSync;
using Dralevio.Longinus.Client.Torrent;
using Dralevio.Longinus.Client.Watchdog;

internal sealed class TorrentSyncService : ITorrentManager2, ITorrentTaskObserver, IDisposable {
    private readonly string                              _HostBaseDir;
    /// <summary>
    /// Keyed by base64 info hash, compared ignoring case; every read and write of this map happens
    /// inside a delegate queued on _TaskLoop.
    /// </summary>
    private readonly Dictionary<string, TaskEntry>       _TorrentTaskMap      = new( StringComparer.OrdinalIgnoreCase );
    private readonly ILogger                             _Logger;
    private readonly string                              _RemoteBaseDir;
    /// <summary>
    /// Set by Dispose; once true, updateTorrentManagers_sys and onEngineChanged_sys no longer
    /// create downloaders.
    /// </summary>
    private          bool                                _Disposed;
    
    /// <summary>
    /// The single active downloader, or null; only updateTorrentManagers_sys creates one, and only
    /// while this is null.
    /// </summary>
    private          TorrentDownloader?                  _engine;
    private          IBlackboardManager                  _BlackboardManager;
    private          WebDavConfig                        _WebDavConfig;
    private          ILoggerFactory                      _LoggerFactory;
    /// <summary>
    /// Raised from updateTorrentState_sys after a changed state has been stored; Dispose drops all
    /// listeners.
    /// </summary>
    private          event Action <ITorrentManager2, k_TorrentTask, SessionState>?
	                                                     StateChanged;
    private          TorrentClientStateManager           _TorrentClientStateManager;
    private readonly TaskLoop                            _TaskLoop;

    /// <summary>
    /// The state manager, loop, blackboard manager and logger factory are null-checked; the remote
    /// base URL is read from webDavConfig once, here.
    /// </summary>
    public TorrentSyncService( ILoggerFactory loggerFactory, string hostBaseDir, TorrentClientStateManager torrentClientStateManager,
							  WebDavConfig webDavConfig,
							  IBlackboardManager blackboardManager,
							  TaskLoop taskLoop ) {
        Microsoft.Requires.NotNull( torrentClientStateManager, nameof( torrentClientStateManager ) );		
		Microsoft.Requires.NotNull( taskLoop, nameof( taskLoop ) );
		Microsoft.Requires.NotNull( blackboardManager, nameof( blackboardManager ) );
		Microsoft.Requires.NotNull( loggerFactory, nameof( loggerFactory ) );
        _Logger = loggerFactory.Create( nameof( TorrentSyncService ) );
        _LoggerFactory = loggerFactory;

        _WebDavConfig              = webDavConfig;
        _RemoteBaseDir			   = webDavConfig.GetBaseUrl();
        _HostBaseDir               = hostBaseDir;
        _TorrentClientStateManager = torrentClientStateManager;
        _BlackboardManager         = blackboardManager;
        _TaskLoop                  = taskLoop;
    }

    public void Add( k_TorrentTask torrentTaskDesc, string downloadUrl, EventWaitHandle initFinished ) {
        if ( torrentTaskDesc == null ) throw new ArgumentNullException( nameof( torrentTaskDesc ) );
        // The service stores the Clone() result, and the parameter is then nulled, so the queued
        // delegate can only reach the clone.
        var torrentTaskDesc_ = (k_TorrentTask) torrentTaskDesc.Clone();

        torrentTaskDesc = null!;

        // A relative DownloadDir is rooted under the host base directory, e.g. "jobA" becomes
        // Path.Combine(_HostBaseDir, "jobA"), so the duplicate check below compares full paths.
        if ( !Path.IsPathRooted( torrentTaskDesc_.DownloadDir ) ) {
            torrentTaskDesc_.DownloadDir = Path.Combine( _HostBaseDir, torrentTaskDesc_.DownloadDir );
        }
        _TaskLoop.QueueWait( () => {
			// Checks run in this order, and any failure stops before the map changes: another task
			// on the same directory, files already on disk when Overwrite is off, a torrent file
			// with no MD5, and a duplicate info hash.
			if ( findTorrentTaskExtByDownloadDir_sys( torrentTaskDesc_.DownloadDir ) != null ) {
				throw new ArgumentException( "Given download directory is already present", nameof(torrentTaskDesc) );
			}

			if ( !torrentTaskDesc_.Overwrite && downloadNoOverwrite_sys( torrentTaskDesc_ ) ) {
				throw new InvalidOperationException( "Torrent already exists" );
			}

			// MD5 sums are required because the start-up directory check verifies local files with
			// CheckMd5.
			if ( torrentTaskDesc_.GetTorrent().Files.Any( f => f.MD5 == null ) ) {
				throw new InvalidOperationException( "Torrent does not have a MD5 sum." );
			}

			string infoHash64 = torrentTaskDesc_.GetTorrentInfoHash64();
			if ( _TorrentTaskMap.TryGetValue( infoHash64, out var existingEntry ) ) {
				throw new InvalidOperationException( "Torrent with this info hash is already present" );
			}
			var torrentState = new SessionState( 0, false, false );
			var entry = new TaskEntry();
			entry.SetTask( torrentTaskDesc_ );
			entry.SetRelativePath( downloadUrl );
			entry.SetStatus( torrentState );
			_TorrentTaskMap.Add( infoHash64, entry );
			// initFinished is passed to Start, which sets it in its finally block; if a check
			// above throws, Start is not reached and Add never sets the handle.
			Start( infoHash64, initFinished );
		} );
    }

    public k_TorrentTask GetTask( string infoHash64 ) {
        return findTorrentTaskExtByInfoHash( infoHash64 ).GetTask();
    }

    /// <summary>
    /// Any failure, including an empty or unknown hash, is swallowed and reported as null.
    /// </summary>
    public SessionState? GetTorrentState( string infoHash64 ) {
        try {
            return findTorrentTaskExtByInfoHash( infoHash64 ).GetStatus();
        }
        catch {
            return null;
        }
    }

    public void Remove( string infoHash64 ) {
        string infoHash64_ = infoHash64;
        if ( string.IsNullOrEmpty(infoHash64_) ) {
            throw new ArgumentException( "Torrent state id must not be null or empty", nameof(infoHash64) );
        }
        try {
            // Stop runs first because it must look the entry up in the map to mark it stopped and
            // shut down its downloader; after the removal below, that lookup would throw
            // k_TorrentNotFoundException.
            _TaskLoop.QueueWait( () => {
				// Let's try to stop it (no-op if already stopped)
				Stop( infoHash64_ );

				// Remove from local list
				_TorrentTaskMap.Remove( infoHash64_ );

				// Remove from remote list
				tryRemoveTorrentTaskExt_sys( infoHash64_ );
			} );
        }
        catch ( Exception ex ) {
            _Logger.Error( ex, "Exception raised during PurgeTorrent(): " + ex.Message );
            throw;
        }
    }

    public void Start( string infoHash64, EventWaitHandle notification) {
        if ( infoHash64 == null ) {
            throw new ArgumentNullException( nameof(infoHash64) );
        }
        try {
            _TaskLoop.QueueWait( () => {
                var torrentTask = findTorrentTaskExtByInfoHash( infoHash64 );
                var torrentTaskDesc = torrentTask.GetTask();

                // A task that is already running and complete is left untouched; a running task
                // that is incomplete or failed is restarted with its failed flag cleared.
                if ( torrentTaskDesc.IsRunning && torrentTask.GetStatus().GetIsComplete() ) {
                    return;
                }

                torrentTaskDesc.IsRunning = true;
                torrentTask.GetStatus().SetIsFailed( false );
                _Logger.Debug( $"StartTorrent( {infoHash64}, ... ). DownloadDir= {torrentTask.GetTask().DownloadDir}" );
                // If another task's downloader is active, this only marks the task running;
                // onEngineChanged_sys picks it up once that downloader stops or fails.
                updateTorrentManagers_sys( torrentTask );
            } );
        }
        catch( Exception ex ) {
            _Logger.Error( ex, "Exception raised during StartTorrent(): " + ex.Message );
            throw;
        }
        finally {
            // Set on both success and failure, so a waiter is released either way; a null handle
            // is allowed.
            notification?.Set();
        }
    }

    #region Progress events

    public void AddStateListener( Action<ITorrentManager2, k_TorrentTask, SessionState> listener ) {
        StateChanged += listener;
    }

    public void RemoveStateListener( Action<ITorrentManager2, k_TorrentTask, SessionState> listener ) {
        StateChanged -= listener;
    }

    #endregion

    public void Stop( string infoHash64 ) {
        if ( infoHash64 == null ) {
            throw new ArgumentNullException( nameof(infoHash64) );
        }
        try {
            _TaskLoop.QueueWait( () => {
                var torrentTask = findTorrentTaskExtByInfoHash( infoHash64 );
                var torrentTaskDesc = torrentTask.GetTask();
                torrentTaskDesc.IsRunning = false;
                _Logger.Debug( $"StopTorrent( {infoHash64} ). DownloadDir= {torrentTask.GetTask().DownloadDir}" );
                // The downloader is stopped only when it is running this exact k_TorrentTask
                // instance; otherwise the task is just marked as not running.
                updateTorrentManagers_sys( torrentTask );
            } );
        }
        catch( Exception ex ) {
            _Logger.Error( ex, "Exception raised during StopTorrent(): " + ex.Message );
            throw;
        }
    }

    // ITorrentTaskObserver notifications

    void ITorrentTaskObserver.OnStarted( ITorrentJob downloadContext, CancellationToken cancellationToken ) {
        // An existing download directory is verified under the job's cancellation token, and a
        // missing one skips verification. Cancellation is rethrown without logging; other errors
        // are logged and rethrown.
        if ( downloadContext == null ) throw new ArgumentNullException( nameof(downloadContext) );

        try {
            if ( Directory.Exists( downloadContext.GetTask().DownloadDir ) ) {
                bool recursive = downloadContext.GetTask().IsRecursive();
                verifyDownloadDir( downloadContext.GetTask().DownloadDir, recursive, downloadContext.GetTask().GetTorrent(), downloadContext.GetTask().Sync, cancellationToken );
            }
        }
        catch ( OperationCanceledException ) {
			throw;
        }
        catch ( Exception ex ) {
            _Logger.Error( ex, "OnDownloadRequest(): Error verifying path: " + ex.Message );
            throw;
        }
    }

    /// <summary>
    /// Stopped, failed and stop notifications all queue onEngineChanged_sys, which releases the
    /// finished downloader and starts the next eligible task.
    /// </summary>
    void ITorrentTaskObserver.OnStopped( ITorrentJob downloadContext) {
        _Logger.Info( "Starting downloads to: " + downloadContext.GetTask().DownloadDir );
        _TaskLoop.Queue( () => { onEngineChanged_sys( downloadContext ); } );
    }

    void ITorrentTaskObserver.OnDownloadFail( ITorrentJob downloadContext, Exception ex ) {
        _Logger.Warn( ex, "Error during Download: " + ex.Message + "\nDownload dir= " + downloadContext.GetTask().DownloadDir );
        _TaskLoop.Queue( () => onEngineChanged_sys( downloadContext ) );
    }

    void ITorrentTaskObserver.OnStateChanged( ITorrentJob downloadContext) {
        //Queue on TaskLoop, otherwise exceptions would get lost.
        try {
            _TaskLoop.Queue( () => {
                // The job's GetName() is used as the info-hash key; the entry's status becomes the
                // object GetState() returns, and that state is then mirrored to the state manager.
                findTorrentTaskExtByInfoHash( downloadContext.GetName() ).SetStatus( downloadContext.GetState() );
                updateTorrentState_sys( downloadContext );
            } );
        }
        catch {
            // not critical
        }
    }

    void ITorrentTaskObserver.OnStop( ITorrentJob downloadContext) {
        _Logger.Info( "Stopping downloads to: " + downloadContext.GetTask().DownloadDir );
        _TaskLoop.Queue( () => onEngineChanged_sys( downloadContext ) );
    }

    public void Dispose() {
		// _Disposed is set first so that an onEngineChanged_sys already queued on the loop does
		// not start a new downloader after this one is torn down.
		_Disposed = true;
        if ( null != _engine ) {
            try {
                _engine.Stop();
                _engine.Dispose();
            } catch ( Exception ex ) {
				// Errors from stopping the downloader are logged and not rethrown, so disposal
				// goes on to clear _engine and the listeners.
				_Logger.Error( ex, "Exception raised while disposing ClientEngine: " + ex.Message );
            }
        }
        _engine = null;
        StateChanged = null;
        _Logger.Debug( "Torrent client dispose()'ed" );
    }

    private void onEngineChanged_sys( ITorrentJob engine ) {
        _Logger.Debug( "ClientEngine changed" );

        // A notification from a downloader other than the current one is stale and ignored, while
        // one from the current downloader clears _engine. With no current downloader, the scan
        // below still runs.
        if ( _engine != null ) {
            if ( ( object ) _engine == engine ) {
                _engine = null;
            } else {
                return;
            }
        }

        if ( _Disposed ) {
            return;
        }

        // Each running task that is neither failed nor complete is offered to
        // updateTorrentManagers_sys. That method returns once _engine is set, so only the first
        // such task in map enumeration order gets the new downloader.
        foreach ( string infoHash64 in _TorrentTaskMap.Keys ) {
            TaskEntry torrentTask = _TorrentTaskMap[ infoHash64 ];
            if ( torrentTask.GetTask().IsRunning && !torrentTask.GetStatus().GetIsFailed() && !torrentTask.GetStatus().GetIsComplete() ) {
                updateTorrentManagers_sys( torrentTask );
            }
        }
    }

    private void updateTorrentManagers_sys( TaskEntry torrentTask ) {
        if ( torrentTask == null ) throw new ArgumentNullException( nameof(torrentTask) );
        if ( _Disposed ) return;

        _Logger.Debug( "updateTorrentManagers_sys( {0} ). _engine= {1}",
            torrentTask.GetTask().GetTorrentInfoHash64(),
            _engine == null ? "(none)" : _engine.GetName()
        );
        if ( torrentTask.GetTask().IsRunning ) {
			if (_engine != null) {
				// Already running for some reason. Let's not start another.
				return;
			}

			// The remote target is the base URL ending in '/' plus the relative path with its
			// leading directory separators trimmed, e.g. base "dav" and relative path "/set1" on a
			// '/' platform give "dav/set1".
			var outputPath = _RemoteBaseDir.EnsureEnds( Path.AltDirectorySeparatorChar );
            if ( !string.IsNullOrEmpty( torrentTask.GetRelativePath() ) ) {
                outputPath += torrentTask.GetRelativePath().TrimStart( Path.DirectorySeparatorChar );
            }

            _engine = new TorrentDownloader( _LoggerFactory );
            // This service is passed as the observer, so the downloader's start, state, failure
            // and stop callbacks come back to the ITorrentTaskObserver members above.
            _engine.Initialize( torrentTask.GetTask(), outputPath, this, _WebDavConfig );
            _engine.Start();
			_Logger.Debug( "Done starting download" );
        } else {
            // Reference comparison: stopping a task that the current downloader is not running
            // leaves that downloader alone.
            if ( _engine == null || (object) _engine.GetTask() != torrentTask.GetTask() ) {
                return;
            }
            _engine.Stop();
            _engine.Dispose();
            _engine = null;
            _Logger.Debug( "Stopped torrent download" );
        }
    }

    private TaskEntry findTorrentTaskExtByDownloadDir_sys( string downloadDir ) {
        string downloadDir_ = downloadDir;
        if ( string.IsNullOrEmpty( downloadDir_ ) ) {
            throw new ArgumentException( "downloadDir must not be null or empty" );
        }

        // Compares the rooted DownloadDir strings ignoring case, and returns null when no task
        // uses the directory.
        return _TorrentTaskMap.Values.FirstOrDefault( ( e ) => string.Equals( e.GetTask().DownloadDir, downloadDir_, StringComparison.OrdinalIgnoreCase ) );
    }

    /// <summary>
    /// Drops only the persisted peer state; the caller removes the map entry.
    /// </summary>
    private void tryRemoveTorrentTaskExt_sys( string infoHash64 ) {
        if ( string.IsNullOrEmpty( infoHash64 ) ) {
            throw new ArgumentException(  "Torrent state id must not be null or empty" );
        }
        _TorrentClientStateManager.RemoveState( infoHash64 );
    }

    private void updateTorrentState_sys( ITorrentJob downloadContext ) {
        if ( downloadContext == null ) {
            throw new ArgumentNullException( nameof(downloadContext) );
        }

        // There are three cases. With no stored state, one is built from the job, with PieceCount
        // taken from the bitmap length. If bytes, completion or failure differ, those fields and
        // the bitmap are refreshed. Otherwise nothing is stored or raised.
        if ( !_TorrentClientStateManager.TryGetState( downloadContext.GetName(), out var peerState ) ) {
            peerState = new k_TorrentPeerState {
                Complete = downloadContext.GetState().GetIsComplete(),
                DataBytesDownloaded = downloadContext.GetState().GetBytesDownloaded(),
                InfoHash64 = downloadContext.GetName(),
                LastTrackerUpdate = new DateTime(0, DateTimeKind.Utc),
                Name = downloadContext.GetTask().GetTorrent().Name,
                BitMap = downloadContext.GetData(),
                PieceCount = downloadContext.GetData().Length,
            };
            peerState.SetFailed( downloadContext.GetState().GetIsFailed() );
        }
        else if ( peerState.DataBytesDownloaded != downloadContext.GetState().GetBytesDownloaded() 
            || peerState.Complete != downloadContext.GetState().GetIsComplete()
            || peerState.IsFailed() != downloadContext.GetState().GetIsFailed() ) {

			peerState.DataBytesDownloaded = downloadContext.GetState().GetBytesDownloaded();
            peerState.Complete = downloadContext.GetState().GetIsComplete();
            peerState.SetFailed( downloadContext.GetState().GetIsFailed() );
            peerState.BitMap = downloadContext.GetData();
        }
        else { 
			// New state and old state are the same. No update needed.
			return;
		}

		try {
			// Progress covers every piece index from 0 through PieceCount - 1, e.g. 0..99 for a
			// 100-piece bitmap.
			peerState.Progress = peerState.CalculateProgress( 0, peerState.PieceCount - 1 );

			// The state is stored, with a 150-day TimeSpan, before listeners are told; an
			// exception from either step is logged and swallowed.
			_TorrentClientStateManager.SetState( downloadContext.GetName(), peerState, TimeSpan.FromDays( 150 ) );
			StateChanged?.Invoke( this, downloadContext.GetTask(), downloadContext.GetState() );
        }
        catch ( Exception ex ) {
            _Logger.Error( ex, "updateTorrentState_sys(): Update new state error: " + ex.Message );
        }
    }

    private TaskEntry findTorrentTaskExtByInfoHash( string infoHash64 ) {
        string infoHash64_ = infoHash64;
        if ( string.IsNullOrEmpty(infoHash64_) ) {
            throw new ArgumentException( "Torrent id must not be null or emtpy" );
        }

        TaskEntry? state = null;
        // The lookup runs on the loop and relies on QueueWait having run the delegate before it
        // returns, because state is read right after. A missing key surfaces as
        // k_TorrentNotFoundException.
        _TaskLoop.QueueWait( () => {
            try {
                state = _TorrentTaskMap[ infoHash64_ ];
			}
			catch ( KeyNotFoundException ) {
                throw new k_TorrentNotFoundException( infoHash64_ );
            }
        } );
        return state!;
    }

    /// <summary>
    /// Mutable holder for one task: the cloned k_TorrentTask, the relative path from Add, and the
    /// current SessionState, which OnStateChanged replaces. Add sets all three before the entry
    /// goes into the map.
    /// </summary>
    private sealed class TaskEntry {
        private string _RelativePath = null!;
        private k_TorrentTask _Task = null!;
        private SessionState _Status = null!;

        public string GetRelativePath() {
            return _RelativePath;
        }

        public void SetRelativePath( string relativePath ) {
            _RelativePath = relativePath;
        }

        public k_TorrentTask GetTask() {
            return _Task;
        }

        public void SetTask( k_TorrentTask task ) {
            _Task = task;
        }

        public SessionState GetStatus() {
            return _Status;
        }

        public void SetStatus( SessionState status ) {
            _Status = status;
        }
    }

    private static void verifyDownloadDir( string downloadDir, bool recursive, MonoTorrent.Common.Torrent torrent, bool syncTo, CancellationToken cancellationToken) {
        if ( string.IsNullOrEmpty( downloadDir ) ) throw new ArgumentException( "Download directory must not be null or empty", nameof(downloadDir) );

        // A missing directory, a file-system root and a null torrent are rejected before any file
        // is touched; the scan then starts from the full path with an empty relative fragment.
        var di = new DirectoryInfo( downloadDir );
        if ( !di.Exists ) {
            throw new ArgumentException( "Not an existing download directory", nameof(downloadDir) );
        }
        if ( di.Parent == null ) {
            throw new ArgumentException( "Cannot download to file system root", nameof(downloadDir) );
        }
        if ( torrent == null ) {
            throw new ArgumentNullException( nameof(torrent) );
        }

        verifyDownloadDirInternal( di.FullName, string.Empty, recursive, torrent.Files, syncTo, cancellationToken );
    }

    private static void verifyDownloadDirInternal( string rootDir, string pathFragment, bool recurseSubs, IEnumerable<TorrentFile> torrentFiles, bool syncTo, CancellationToken cancellationToken ) {
        var currentDi = new DirectoryInfo( Path.Combine( rootDir, pathFragment ) );
        if ( currentDi.Parent == null ) {
            // Since verifyDownloadDir() already checks for this, this case should only happen if
            // we get a bug, not because of malformed parameters.
            throw new ArgumentException( "File System root must have been processed", nameof(rootDir) );
        }

        foreach ( var fi in currentDi.GetFiles() ) {
            // First, check cancellation token. When this get's cancelled, we're no-op
            cancellationToken.ThrowIfCancellationRequested();

            // Torrent paths are converted to the platform separator and compared with the file's
            // path relative to the root; on Windows, entry sub/a.bin becomes sub\a.bin and matches
            // file a.bin in fragment sub.
            var torrentFile = torrentFiles.FirstOrDefault( f => f.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).EqualsCI( Path.Combine( pathFragment, fi.Name ) ) );
            // If we do not want to sync TO the storage, we do not delete
            // unknown files
            if ( torrentFile == null && syncTo ) {
                fi.Delete();
            }
            else if ( torrentFile != null && fi.Length >= torrentFile.Length ) {
                // Ok, file seems to exist. Now check MD5 sum
                if ( !torrentFile.CheckMd5( fi, cancellationToken ) ) {
                    // A file at least as long as its torrent entry that fails the MD5 check is
                    // deleted; a shorter file is kept as it is.
                    fi.Delete();
                }
            }
        }

		// No need to check directories when not doing a recursive sync
		if ( !recurseSubs ) {
			// Without recursion only the top-level files are checked, and subdirectories are kept.
			return;
		}

		var directories = currentDi.GetDirectories();
		foreach ( var subDi in directories ) {
			cancellationToken.ThrowIfCancellationRequested();

			string subFragment = Path.Combine( pathFragment, subDi.Name );
			// The trailing separator makes the prefix test match whole folder names, so folder
			// "sub" does not claim a torrent path under "subdir".
			string relPath = subFragment + Path.DirectorySeparatorChar;

			// A folder with no torrent file beneath it is deleted with its contents only when
			// syncTo is set. Otherwise the scan descends with just the torrent files under that
			// folder, and every deeper level is scanned recursively.
			if ( !torrentFiles.Any( _ => _.Path.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar )
					.StartsWithCI( relPath ) )
					&& syncTo ) {

				// If we do not want to sync TO the storage, we do not delete
				// unknown folders
				subDi.Delete( true );

			} else {

				verifyDownloadDirInternal( rootDir, subFragment, true, torrentFiles.Where( _ => _.Path
					.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar )
					.StartsWithCI( relPath ) ), syncTo, cancellationToken );
			}
		}
    }

    private static bool downloadNoOverwrite_sys( k_TorrentTask task ) {
        // True when any torrent file already exists at its path under DownloadDir; Add rejects
        // such a task unless Overwrite is set.
        return task.GetTorrent().Files.Any( f => File.Exists( Path.Combine( task.DownloadDir, f.Path ) ) );
    }

}
