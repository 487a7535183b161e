/*
 * Keeps a persistent store of torrent tasks on a blackboard and drives an ITorrentClient to match
 * it. Tasks come from two sources: the Blackboard source, reconciled by SyncTasks against a
 * supplied list, and the Interface source, added through Add. Start, Stop and Remove act on the
 * client and then update the store's running flag, all under _operationLocker. Start can first
 * prune the download directory so it holds only the torrent's files. RefreshStates copies client
 * peer states into a TorrentClientStateManager and raises StateChanged when a state differs from
 * the stored one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MonoTorrent.Common;
using NLog;
using Dralevio;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
    public class k_TorrentManager : ITorrentManager, IDisposable
    {
        #region Fields
        private ITorrentClient           c_TorrentClient;
        private readonly string          as_DefaultSavePath;
        /// <summary>
        /// Task store keyed by base-64 info hash and built on c_Blackboard; its indexer throws
        /// IndexOutOfRangeException for an unknown hash, which GetTask relies on.
        /// </summary>
        private global::TorrentTaskStore k_Cache;
        private TorrentClientStateManager c_ClientStateManager;
        private IBlackboard              c_Blackboard;
        /// <summary>
        /// Backing delegate for StateChanged. It is only changed through the compare-and-swap loops
        /// in the event accessors.
        /// </summary>
        private EventHandler<k_StateChangedEventArgs> eh_StateChanged;
        /// <summary>
        /// Monitor locks are reentrant, so NewTask and SyncTasks can call Start, Stop and Remove
        /// while already holding this lock without deadlocking.
        /// </summary>
        private object _operationLocker = new object();

        private static NLog.Logger m_Logger = LogManager.GetLogger("Client.Monitoring");
        #endregion

        #region Constructors
        public k_TorrentManager(ITorrentClient ak_TorrentClient, string as_DefaultSavePath, IBlackboardManager ak_Manager, TorrentClientStateManager clientStateManager, string as_LocalTaskPath)
        {
            if (ak_TorrentClient == null) throw new ArgumentNullException(StringLookup.Get(-1482044599));
            if (string.IsNullOrEmpty(as_DefaultSavePath)) throw new ArgumentException(StringLookup.Get(-1482044604), StringLookup.Get(-1482044749));
            if (ak_Manager == null) throw new ArgumentNullException(StringLookup.Get(-1482044786));
            if (clientStateManager == null) throw new ArgumentNullException(StringLookup.Get(-1482044795));
            if (as_LocalTaskPath == null) throw new ArgumentNullException(StringLookup.Get(-1482044784));

            // The default save path is created here so that relative task directories later
            // combined with it have an existing parent.
            if (!Directory.Exists(as_DefaultSavePath))
                try 
                { 
                    Directory.CreateDirectory(as_DefaultSavePath); 
                }
                catch (Exception exception)
                {
                    // The failure text is concatenated with the full exception, and the original
                    // is kept as the inner exception.
                    throw new Exception(StringLookup.Get(-1482044679) + exception, exception);
                }

            this.c_TorrentClient = ak_TorrentClient;
            this.as_DefaultSavePath = as_DefaultSavePath;
            this.c_ClientStateManager = clientStateManager;
            // The store and the task list it persists live on the blackboard that the manager
            // returns for as_LocalTaskPath.
            this.c_Blackboard = ak_Manager.Get(as_LocalTaskPath);
            k_Cache = new global::TorrentTaskStore(this.c_Blackboard);
            
            // Init reads k_Cache, so it must run after the store is assigned.
            Init();
        }
        #endregion

        #region Methods
        /// <summary>
        /// This loop takes no lock. States whose TorrentState string equals the name of
        /// TorrentState.Hashing are skipped, so a state is only recorded or announced once hashing
        /// ends.
        /// </summary>
        internal void RefreshStates()
        {
            foreach (k_TorrentPeerState _state in c_TorrentClient.State)
                if (_state.TorrentState == TorrentState.Hashing.ToString()) continue;
                else UpdateState(_state);
        }
        
        /// <summary>
        /// Reconciles Blackboard-sourced tasks with ak_Tasks in two passes under one lock: first it
        /// removes stored tasks that are no longer listed, then it adds or realigns the listed
        /// ones. Interface-sourced tasks are never touched here.
        /// </summary>
        internal void SyncTasks(List<k_TorrentTask> ak_Tasks)
        {
            #region Сверка Tasks
            lock (_operationLocker)
            {
                #region Удаление Tasks
                // Tasks are matched by comparing the full torrent bytes, not the info hash. Any
                // stored Blackboard task whose bytes appear in no incoming task is removed.
                foreach (var _task in k_Cache.GetAllTasks().Where(p_Task => p_Task.Source == e_TaskSource.Blackboard))
                    if (ak_Tasks.FirstOrDefault(p_Task => p_Task.TorrentBytes.AsSpan().SequenceEqual(_task.TorrentBytes)) == null)
                    {
                        string _strInfoHash = _task.GetTorrentInfoHash64();
                        try
                        {
                            // Remove rethrows on failure. Catching here lets the loop go on to the
                            // remaining tasks.
                            Remove(_strInfoHash);
                            m_Logger.Debug(StringLookup.Get(-1482044913) + _strInfoHash + StringLookup.Get(-1482050366) + _task.DownloadDir + StringLookup.Get(-1482055503));
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Error(ex, StringLookup.Get(-1482052943) + _strInfoHash + StringLookup.Get(-1482052972) + ex.Message);
                        }
                    }
                #endregion

                #region Добавление и обновление Tasks
                foreach (k_TorrentTask _task in ak_Tasks)
                {
                    // The store is queried again for each incoming task, so it already reflects
                    // the removals from the first pass.
                    k_SourceAssignedTask _sourceAssignedTask = k_Cache.GetAllTasks().Where(p_Task => p_Task.Source == e_TaskSource.Blackboard)
                                                                .FirstOrDefault(p_Task => p_Task.TorrentBytes.AsSpan().SequenceEqual(_task.TorrentBytes));
                    string _strInfoHash = _task.GetTorrentInfoHash64();

                    if (_sourceAssignedTask != null)
                    {
                        //Несоответствие состояния
                        if (_sourceAssignedTask.IsRunning != _task.IsRunning)
                        {
                            if (_task.IsRunning) Start(_strInfoHash, null);
                            else Stop(_strInfoHash);
                            // The flag is written even when Stop returned false without touching
                            // the store because the client did not know the torrent.
                            k_Cache.SetTaskRunning(_strInfoHash, _task.IsRunning);
                        }
                    }
                    else
                        try
                        {
                            // The null abort handle means a directory sync started by this task
                            // cannot be cancelled.
                            NewTask(_task, e_TaskSource.Blackboard, null);
                            m_Logger.Debug(StringLookup.Get(-1482044826) + _strInfoHash + StringLookup.Get(-1482050366) + _task.DownloadDir + StringLookup.Get(-1482055503));
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Error(ex, StringLookup.Get(-1482052827) + ex.Message);
                        }
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Синхронизация директории с файлами торрента.
        /// </summary>
        /// <param name="as_DownloadPath">Путь для синхронизации.</param>
        /// <param name="ac_Torrent">Торрент, на основании которого будет выполняться синхронизация.</param>
        private static void SyncTorrentDirectory(string as_DownloadPath, bool ab_IsRecursive, MonoTorrent.Common.Torrent ac_Torrent, EventWaitHandle ah_AbortTask)
        {
            // Rejects an empty path, a missing directory and a filesystem root (Parent is null),
            // so the deletions in RecursiveSync never run on a root.
            if (string.IsNullOrEmpty(as_DownloadPath))
                throw new ArgumentException(StringLookup.Get(-1482045231), StringLookup.Get(-1482045391));

            DirectoryInfo _downloadDir = new DirectoryInfo(as_DownloadPath);
            if (!_downloadDir.Exists) throw new ArgumentException(StringLookup.Get(-1482045428), StringLookup.Get(-1482045322));
            if (_downloadDir.Parent == null) throw new ArgumentException(StringLookup.Get(-1482045363), StringLookup.Get(-1482043406));
            if (ac_Torrent == null) throw new ArgumentNullException(StringLookup.Get(-1482043447));

            // Recursion starts with an empty relative path, so torrent file paths are compared
            // relative to the download directory.
            RecursiveSync(_downloadDir.FullName, string.Empty, ab_IsRecursive, ac_Torrent.Files, ah_AbortTask);
        }

        /// <summary>
        /// Makes one directory level match the torrent. Files not in the list are deleted, and
        /// files longer than their torrent entry are cut to that length. For example, with torrent
        /// files a/b.bin and c.txt and local entries c.txt (oversized), d.txt, a/ and e/: d.txt is
        /// deleted, c.txt is truncated, e/ is deleted, and a/ is visited with only a/b.bin.
        /// </summary>
        private static void RecursiveSync(string as_DownloadPath, string as_CurrentPath, bool ab_IsRecursive, IEnumerable<TorrentFile> ac_TorrentFiles, EventWaitHandle ah_AbortTask)
        {
            DirectoryInfo _k_CurrentPath = new DirectoryInfo(Path.Combine(as_DownloadPath, as_CurrentPath));
            // Guards each recursive level against resolving to a root, like the check in
            // SyncTorrentDirectory.
            if (_k_CurrentPath.Parent == null) throw new ArgumentException(StringLookup.Get(-1482057415), StringLookup.Get(-1482045248));

            foreach (FileInfo _file in _k_CurrentPath.GetFiles())
            {
                // WaitOne(0) polls the handle without blocking. The abort is only seen between
                // files and surfaces as MarkerException, which Start logs and rethrows.
                if (ah_AbortTask != null && ah_AbortTask.WaitOne(0)) throw new MarkerException();

                // Torrent paths have alternate separators turned into the platform separator, so
                // that both forms compare equal to the locally combined relative path.
                TorrentFile _localTorrentFile = ac_TorrentFiles.FirstOrDefault(p_File => p_File.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).EqualsCI(Path.Combine(as_CurrentPath, _file.Name)));
                //Есть лишний файл - удаляем.
                if (_localTorrentFile == null)
                    _file.Delete();
                else
                    if (_localTorrentFile.Length < _file.Length)
                    {
                        // OpenWrite followed by SetLength cuts the file down to the torrent's
                        // length. Files shorter than their entry are left for the client to
                        // complete.
                        using (FileStream _stream = _file.OpenWrite())
                            _stream.SetLength(_localTorrentFile.Length);
                    }
            }
            // With ab_IsRecursive false, subdirectories are left untouched.
            if (ab_IsRecursive)
                foreach (DirectoryInfo _dir in _k_CurrentPath.GetDirectories())
                {
                    string _strSubPath = Path.Combine(as_CurrentPath, _dir.Name);
                    // The trailing separator keeps a directory "a" from claiming files under "ab",
                    // since "ab\x" does not start with "a\".
                    string _strPrefix = _strSubPath + Path.DirectorySeparatorChar;
                    if (!ac_TorrentFiles.Any(p => p.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).StartsWithCI(_strPrefix)))
                        _dir.Delete(true);
                    else
                        RecursiveSync(as_DownloadPath, _strSubPath, true, ac_TorrentFiles.Where(p => p.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).StartsWithCI(_strPrefix)), ah_AbortTask);
                }
        }

        /// <summary>
        /// Действия при первоначальном старте компоненте управления торрентами.
        /// </summary>
        private void Init()
        {
            // At construction, only Blackboard-sourced tasks stored as running are restarted. Each
            // failure is logged so the remaining tasks still start.
            lock (_operationLocker)
                foreach (var _task in k_Cache.GetAllTasks().Where(p_Task => p_Task.IsRunning && p_Task.Source == e_TaskSource.Blackboard))
                    try
                    {
                        Start(_task.GetTorrentInfoHash64(), null);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Error(ex, StringLookup.Get(-1482043532) + ex.Message);
                    }
        }

        #region API ITorrentManager
        #region Events
        public event EventHandler<k_StateChangedEventArgs> StateChanged
        {
            // Lock-free subscribe: read the current delegate, build the combined one, and publish
            // it only if the field still holds what was read; otherwise retry.
            add
            {
                EventHandler<k_StateChangedEventArgs> _eh;
                do
                {
                    _eh = this.eh_StateChanged;
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.eh_StateChanged,
                                                                    (EventHandler<k_StateChangedEventArgs>)System.Delegate.Combine(_eh, value),
                                                                    _eh) != _eh);
            }
            // Same compare-and-swap retry as add, using Delegate.Remove.
            remove
            {
                EventHandler<k_StateChangedEventArgs> _eh;
                do
                {
                    _eh = eh_StateChanged;
                }
                while (System.Threading.Interlocked.CompareExchange(ref eh_StateChanged,
                                                                    (EventHandler<k_StateChangedEventArgs>)System.Delegate.Remove(_eh, value),
                                                                    _eh) != _eh);
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Порт, по которому доступен сервис торрентов.
        /// </summary>
        public int NetworkPort { get { return c_TorrentClient.NetworkPort; } }

        /// <summary>
        /// Reads the store each time it is enumerated and takes no lock.
        /// </summary>
        public IEnumerable<k_TorrentTask> Tasks { get {return k_Cache.GetAllTasks().Select(p_Task=>(k_TorrentTask)p_Task);} }
        #endregion
        #region Methods
        /// <summary>
        /// Дабавить торрент.
        /// </summary>
        public void Add(k_TorrentTask ak_TorrentTask, EventWaitHandle abortEvent)
        {
            // NewTask works on a clone, so the caller's task object is not modified. abortEvent
            // can cancel the directory sync if the task starts at once.
            ak_TorrentTask = NewTask(ak_TorrentTask, e_TaskSource.Interface, abortEvent);
        }

        /// <summary>
        /// Изменить загрузочную директорию торрента.
        /// </summary>
        /// <param name="as_InfoHash64">Хэш код торрента.</param>
        /// <param name="as_NewDownloadPath">Новый путь.</param>
        public void ChangeDownloadPath(string as_InfoHash64, string as_NewDownloadPath)
        {
            // A relative path is placed under the default save path; for example, "movies" becomes
            // the save path combined with "movies".
            if (string.IsNullOrEmpty(as_InfoHash64)) throw new ArgumentException(StringLookup.Get(-1482044837), StringLookup.Get(-1482044995));

            //Если an_NewDownloadPath не является полной строкой пути, предполагаюцца to be a subdirectory of as_DefaultSavePath.
            if (!Path.IsPathRooted(as_NewDownloadPath))
                as_NewDownloadPath = Path.Combine(as_DefaultSavePath, as_NewDownloadPath);

            k_SourceAssignedTask _task = GetTask(as_InfoHash64);
            _task.DownloadDir = as_NewDownloadPath;

            //Нельзя устанавливать директорию скачивания, в которой уже есть другой торрент.
            if (GetTaskByPath(_task.DownloadDir) != null) throw new ArgumentException(StringLookup.Get(-1482053839), StringLookup.Get(-1482045048));

            // The torrent is removed from the client, stored again with the new directory, and
            // re-added to the client. StartTorrent is not called here.
            c_TorrentClient.RemoveTorrent(as_InfoHash64);
            lock (_operationLocker)
                k_Cache.AddTask(_task);
            c_TorrentClient.AddTorrent(_task.TorrentBytes, _task.DownloadDir);
        }

        /// <summary>
        /// Возвращает Task по хэш коду.
        /// </summary>
        /// <param name="as_InfoHash64">Хэш код tоррента.</param>
        public k_TorrentTask Get(string as_InfoHash64)
        {
            // Throws ArgumentException for an empty hash and k_TorrentNotFoundException for an
            // unknown one.
            return GetTask(as_InfoHash64);
        }

        public k_TorrentPeerState GetState(string as_InfoHash64)
        {
            // The call is made only for its exceptions on an unknown hash. The client state is
            // then matched case-insensitively and is null if the client has none.
            Get(as_InfoHash64);
            return c_TorrentClient.State.FirstOrDefault(p => p.InfoHash64.EqualsCI(as_InfoHash64));
        }

        /// <summary>
        /// Удалить Torrent и данные, загруженные в результате его исполнениия.
        /// </summary>
        /// <param name="as_InfoHash64">Хэш код файла, Tracker и директории.</param>
        public bool Remove(string as_InfoHash64)
        {
            // Order matters: confirm the task exists, stop it, remove it from the client, then
            // drop it from the store and the state manager. The result is Stop's, which is false
            // when the client did not hold the torrent.
            if (string.IsNullOrEmpty(as_InfoHash64))
                throw new ArgumentException(StringLookup.Get(-1482044837), StringLookup.Get(-1482045031));

            try
            {
                Get(as_InfoHash64);

                bool _result = Stop(as_InfoHash64);
                c_TorrentClient.RemoveTorrent(as_InfoHash64);

                lock (_operationLocker)
                {
                    k_Cache.RemoveTask(as_InfoHash64);
                    RemoveState(as_InfoHash64);
                }

                return _result;
            }
            catch (Exception exception)
            {
                m_Logger.Error(exception, StringLookup.Get(-1482054202) + exception.Message);
                // Errors are logged and then rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Запустить торрент.
        /// </summary>
        public bool Start(string as_InfoHash64, EventWaitHandle abortEvent)
        {
            // Only null is rejected here; an empty hash reaches GetTask and fails there with
            // ArgumentException.
            if (as_InfoHash64 == null) throw new ArgumentNullException(StringLookup.Get(-1482045036));

            lock (_operationLocker)
                try
                {
                    k_TorrentTask _task = GetTask(as_InfoHash64);

                    // Pruning runs only for an existing directory on a task with Sync set, and it
                    // happens before the client sees the torrent.
                    if (Directory.Exists(_task.DownloadDir) && _task.Sync)
                        SyncTorrentDirectory(_task.DownloadDir, _task.IsRecursive(), _task.GetTorrent(), abortEvent);

                    // The hash is compared with ==, so the torrent is added to the client only
                    // when no state carries exactly this string.
                    if (c_TorrentClient.State.Any(p_State => p_State.InfoHash64 == as_InfoHash64) == false)
                        c_TorrentClient.AddTorrent(_task.TorrentBytes, _task.DownloadDir);

                    // The hash is recomputed from the stored task rather than taken from the
                    // argument.
                    c_TorrentClient.StartTorrent(_task.GetTorrentInfoHash64());
                    // The running flag is stored only after StartTorrent returns, so a failed
                    // start leaves the flag unchanged.
                    k_Cache.SetTaskRunning(as_InfoHash64, true);

                    m_Logger.Debug(StringLookup.Get(-1482044957) + as_InfoHash64 + StringLookup.Get(-1482050366) + _task.DownloadDir + StringLookup.Get(-1482055503));
                    return true;
                }
                catch (MarkerException)
                {
                    // An abort during directory sync is logged at debug level rather than as an
                    // error, then rethrown so the caller sees the cancellation.
                    m_Logger.Debug(StringLookup.Get(-1482044962) + as_InfoHash64 + StringLookup.Get(-1482055503));
                    throw;
                }
                catch (Exception exception)
                {
                    m_Logger.Error(exception, StringLookup.Get(-1482045170) + exception.Message);
                    throw;
                }
        }

        /// <summary>
        /// Остановить торрент.
        /// </summary>
        public bool Stop(string as_InfoHash64)
        {
            // Throws ArgumentNullException for a null hash and k_TorrentNotFoundException for an
            // unknown one.
            if (as_InfoHash64 == null) throw new ArgumentNullException(StringLookup.Get(-1482045065));

            lock (_operationLocker)
                try
                {
                    k_TorrentTask _task = GetTask(as_InfoHash64);
                    // A torrent unknown to the client returns false without calling StopTorrent or
                    // changing the store flag.
                    if (c_TorrentClient.State.Any(p => p.InfoHash64 == as_InfoHash64) == false) return false;

                    c_TorrentClient.StopTorrent(as_InfoHash64);
                    k_Cache.SetTaskRunning(as_InfoHash64, false);

                    m_Logger.Debug(StringLookup.Get(-1482045118) + as_InfoHash64 + StringLookup.Get(-1482050366) + _task.DownloadDir + StringLookup.Get(-1482055503));
                    return true;
                }
                catch (Exception exception)
                {
                    m_Logger.Error(exception, StringLookup.Get(-1482045271) + exception.Message);
                    throw;
                }
        }
        #endregion
        #endregion
        #endregion

        #region Utils
        private k_SourceAssignedTask GetTask(string as_InfoHash64)
        {
            // Turns the store's IndexOutOfRangeException into k_TorrentNotFoundException, which
            // carries the requested hash.
            if (string.IsNullOrEmpty(as_InfoHash64)) throw new ArgumentException(StringLookup.Get(-1482043452));

            lock (_operationLocker)
                try
                {
                    return k_Cache[as_InfoHash64];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new k_TorrentNotFoundException(as_InfoHash64);
                }
        }

        /// <summary>
        /// Проверка пути для файлов торрента на дубликаты.
        /// </summary>
        /// <param name="as_Path">Искомый путь.</param>
        private k_SourceAssignedTask GetTaskByPath(string as_Path)
        {
            // Path strings are compared as given, without normalization, so a trailing separator
            // makes two paths differ.
            if (string.IsNullOrEmpty(as_Path))
                throw new ArgumentException(StringLookup.Get(-1482045231));

            return k_Cache.GetAllTasks().FirstOrDefault(p_Task => p_Task.DownloadDir.EqualsCI(as_Path));
        }

        private void RemoveState(string as_InfoHash64)
        {
            // Removes the cached peer state so a later state for the same hash counts as new in
            // UpdateState.
            if (string.IsNullOrEmpty(as_InfoHash64)) throw new ArgumentException(StringLookup.Get(-1482044837));

            c_ClientStateManager.RemoveState(as_InfoHash64);
        }

        private void UpdateState(k_TorrentPeerState ak_State)
        {
            if (ak_State == null) throw new ArgumentNullException(StringLookup.Get(-1482043591));

            // DateTime.MinValue has zero ticks, so this only sets the kind to Utc while keeping
            // the instant.
            if (ak_State.LastTrackerUpdate == DateTime.MinValue)
            {
                ak_State.LastTrackerUpdate = new DateTime(0, DateTimeKind.Utc);
            }

            try
            {
                string _strInfoHash64 = ak_State.InfoHash64;
                k_TorrentPeerState _oldState;
                // A state is stored and announced only when none is cached for the hash or the
                // cached one is not Equal to it. Stored states are kept for 150 days.
                if (!c_ClientStateManager.TryGetState(_strInfoHash64, out _oldState) || !_oldState.Equals(ak_State))
                {
                    c_ClientStateManager.SetState(_strInfoHash64,
                                                  ak_State,
                                                  TimeSpan.FromDays(150));
                    
                    if (eh_StateChanged != null) 
                    {
                        k_TorrentTask _task = null;
                        // A failed task lookup is swallowed, so the event is still raised with a
                        // null Task.
                        try { _task = Get(ak_State.InfoHash64); }
                        catch { }
                        eh_StateChanged(this, new k_StateChangedEventArgs {
                                                                            Task = _task,
                                                                            OldState = _oldState,
                                                                            CurrentState = ak_State
                                                                          });
                    }
                }
            }
            catch (Exception ex) { m_Logger.Error(ex, StringLookup.Get(-1482043596) + ex.Message); }
        }

        /// <summary>
        /// Добавление нового торрента.
        /// </summary>
        /// <param name="ak_TorrentTask">Задача торрента</param>
        private k_TorrentTask NewTask(k_TorrentTask ak_TorrentTask, e_TaskSource ae_Source, EventWaitHandle ah_AbortTask)
        {
            // The task is cloned so that the store owns its own copy. The clone's directory is
            // made absolute, must not belong to another stored task, and must hold no torrent file
            // unless Overwrite is set.
            if (ak_TorrentTask == null) throw new ArgumentNullException(StringLookup.Get(-1482045300));

            var _clone = (k_TorrentTask)ak_TorrentTask.Clone();
            ak_TorrentTask = null;

            //Если DownloadDir не является полной строкой пути, предполагюцца that it's to be a subdirectory of as_DefaultSavePath
            if (!Path.IsPathRooted(_clone.DownloadDir))
                _clone.DownloadDir = Path.Combine(as_DefaultSavePath, _clone.DownloadDir);

            //Проверка уникальности Source.DownloadDir
            if (GetTaskByPath(_clone.DownloadDir) != null) throw new ArgumentException(StringLookup.Get(-1482053839), StringLookup.Get(-1482045048));

            //Проверка папки на содержание данных
            if (!_clone.Overwrite) if (PathIsExists(_clone)) throw new System.InvalidOperationException(StringLookup.Get(-1482053763));

            var _strInfoHash = _clone.GetTorrentInfoHash64();
            lock (_operationLocker)
            {
                k_SourceAssignedTask _sameTask;
                // The same info hash from another source is refused; the same source may add it
                // again.
                if (k_Cache.TryGetTask(_strInfoHash, out _sameTask) && _sameTask.Source != ae_Source) 
                    throw new System.InvalidOperationException(StringLookup.Get(-1482045285));

                k_Cache.AddTask(new k_SourceAssignedTask(_clone, ae_Source));
                // Seeds an initial state with the torrent's name and a zero-tick UTC tracker time.
                // This registers the hash with the state manager and raises StateChanged unless an
                // equal state is already stored.
                UpdateState(new k_TorrentPeerState { InfoHash64 = _strInfoHash, Name = _clone.GetTorrent().Name, LastTrackerUpdate = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc) });
                
                // Start runs under the lock already held here, so store insertion, state seeding
                // and start happen as one step for other threads.
                if (_clone.IsRunning)
                  Start(_strInfoHash, ah_AbortTask);
            }

            return _clone;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Returns true as soon as any single torrent file exists under the download directory;
        /// directories alone do not count.
        /// </summary>
        private static bool PathIsExists(Dralevio.Longinus.Common.Torrent.k_TorrentTask ak_Task)
        {
            return ak_Task.GetTorrent().Files.Any(p_File => File.Exists(Path.Combine(ak_Task.DownloadDir, p_File.Path)));
        }

        /// <summary>
        /// Only the blackboard is disposed. The client is left alone, and the store and state
        /// manager references are cleared, so methods that read the store cannot run after this.
        /// </summary>
        public void Dispose()
        {
            c_ClientStateManager = null;
            k_Cache = null;
            if (c_Blackboard != null)
                c_Blackboard.Dispose();
            c_Blackboard = null;
        }
        #endregion
    }
}
