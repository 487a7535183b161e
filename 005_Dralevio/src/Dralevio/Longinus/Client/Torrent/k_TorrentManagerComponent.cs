/*
 * Hosts a torrent client inside the component framework. Initialize resolves arguments and
 * services and checks that the scheduler is already running. It then starts a worker thread that
 * opens the client, builds the k_TorrentManager and publishes the peer id. When synchronized tasks
 * are on, the worker also subscribes to blackboard changes: torrent entries reach the manager as a
 * full task list, and peer entries become per-address URIs for the client. ITorrentManager calls
 * and FindService go through getTorrentManager, which waits on that thread. Dispose withdraws
 * registrations and disposes the manager before the client.
 */
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.Torrent;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Data;
using Dralevio.Framework.Diagnostic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.Net;
using Dralevio.Collections.SpecializedT;

namespace Dralevio.Longinus.Client.Torrent
{
  /// <summary>
  /// Manager of torrent tasks.
  /// </summary>
  [ComponentConfigurationType(typeof(k_TorrentManagerComponent.k_Arguments))]
  public class k_TorrentManagerComponent :
    IComponent, IServiceLocator, ITorrentManager
  {
    /// <summary>
    /// Deserialized loader arguments. If both ConfigurationName and ConfigurationPath are set,
    /// Initialize discards this instance and uses the element loaded from that configuration, so
    /// the remaining fields then come from there.
    /// </summary>
    [XmlRoot("Arguments", Namespace = "http://schemas.vendor.example/Pcf/LoaderConfig/2006")]
    public class k_Arguments
    {
      [XmlElement("ConfigurationName")]
      public string ms_ConfigurationName;

      [XmlElement("ConfigurationPath")]
      public string ms_ConfigurationPath;

      /// <summary>
      /// Expanded through IEnvironmentDescription.ExpandPath before use; an empty value after
      /// configuration loading makes Initialize throw.
      /// </summary>
      [XmlElement("DefaultSavePath")]
      public string ms_DefaultSavePath = @"%ComponentDataPath%";

      /// <summary>
      /// When false, the worker thread adds no blackboard change handlers and does no startup sync.
      /// </summary>
      [XmlElement("SynchronizedTasks")]
      public bool mb_SynchronizedTasks = true;
    }

    /// <summary>
    /// Event broker name whose events make the component rebuild all peer lists and push them to
    /// the client.
    /// </summary>
    public const string UpdatePeersEventName = "UpdateTorrentPeers";

    private ILogger mt_Logger;
    /// <summary>
    /// The 730-day expiration is passed to the port provider and used for the published peer id
    /// entry.
    /// </summary>
    private readonly TimeSpan mt_ChangeExpiration = TimeSpan.FromDays(730);
    private IServiceLocator mt_ServiceLocator;
    private k_TorrentClient mt_TorrentClient;
    private TorrentClientStateManager mt_TorrentClientStateManager;
    private k_TorrentManager mt_TorrentManager;
    private IBlackboardManager mt_BlackboardManager;
    private IBlackboard mt_ClientStateBlackboard;
    private TorrentPortProvider mt_PortProvider;
    private IEventBroker mt_EventBroker;
    private IScheduler mt_Scheduler;
    private ICallbackSchedulerEvent mt_SchedulerEvent;
    private IEnvironmentDescription mt_EnvironmentDescription;
    private Thread mt_Thread;
    /// <summary>
    /// Cleared by getTorrentManager once the worker thread is seen finished, after which callers
    /// stop joining it.
    /// </summary>
    private bool wait = true;

    public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
    {
      // A null or wrongly typed argument fails here with ArgumentNullException.
      k_Arguments lt_Arguments = ak_Arguments as k_Arguments;
      if (lt_Arguments == null)
        throw new ArgumentNullException("torrentManagerArguments");

      mt_Logger = ak_SvLocator.FindThrow<ILoggerFactory>().Create("k_TorrentManagerComponent");

      if ((!string.IsNullOrEmpty(lt_Arguments.ms_ConfigurationName)) && (!string.IsNullOrEmpty(lt_Arguments.ms_ConfigurationPath)))
        lt_Arguments = ak_SvLocator.GetConfigurationElement<k_Arguments>(
          lt_Arguments.ms_ConfigurationName, lt_Arguments.ms_ConfigurationPath);

      if (string.IsNullOrEmpty(lt_Arguments.ms_DefaultSavePath))
        throw new ArgumentException(@"k_Arguments.ms_DefaultSavePath is not defined.");

      mt_Scheduler = ak_SvLocator.FindThrow<IScheduler>();
      // Checked up front because the worker thread registers a periodic event with this scheduler.
      if (!mt_Scheduler.IsRunning)
        throw new InvalidProgramException($"{nameof(mt_Scheduler)}.{nameof(mt_Scheduler.IsRunning)} != True. Must be started before {nameof(k_TorrentManagerComponent)}.");

      mt_ServiceLocator = ak_SvLocator;

      mt_EnvironmentDescription = ak_SvLocator.FindThrow<IEnvironmentDescription>();
      // The save path is expanded on the calling thread, so the worker receives an already
      // resolved path.
      string ls_SavePath = mt_EnvironmentDescription.ExpandPath(lt_Arguments.ms_DefaultSavePath);

      mt_BlackboardManager = ak_SvLocator.FindThrow<IBlackboardManager>();
      mt_PortProvider = new TorrentPortProvider(mt_Logger, mt_BlackboardManager, mt_ChangeExpiration);
      mt_ClientStateBlackboard = mt_BlackboardManager.Get(k_ClassPath<StC.TorrentManager>.FP);
      mt_TorrentClientStateManager = new TorrentClientStateManager(mt_BlackboardManager, k_ClassPath<CtS.TorrentManager.Torrents>.FP);

      // Client creation runs on its own thread, so Initialize returns before the client exists;
      // the lambda captures the argument values resolved above.
      mt_Thread = new Thread(() => initTorrentClient(ak_SvLocator, lt_Arguments.mb_SynchronizedTasks, ls_SavePath));
      mt_Thread.Start();

      // Registered before the worker finishes; calls through this service block in
      // getTorrentManager until the manager is built or the wait gives up.
      mt_ServiceLocator.TryRegister<ITorrentManager>(this);
      mt_ServiceLocator.TryRegister(mt_TorrentClientStateManager);
    }

    private void initTorrentClient(IServiceLocator sl, bool synchronizedTasks, string ls_SavePath)
    {
      try
      {
        mt_Logger.Info("Start TorrentClient thread");
        // The port comes from the port provider, which was created with the same 730-day
        // expiration.
        int portNumber = mt_PortProvider.GetOrAssignPort();

        // Listens on all IPv6 addresses with the provided port.
        mt_TorrentClient = new k_TorrentClient(new IPEndPoint(IPAddress.IPv6Any, portNumber), true, true, false);

        mt_TorrentManager = new k_TorrentManager(
          mt_TorrentClient,
          ls_SavePath,
          mt_BlackboardManager,
          mt_TorrentClientStateManager,
          k_ClassPath<Local.TorrentManager.Torrents>.FP);

        // The peer id is stored under a null key with the 730-day expiration; the using block
        // releases the blackboard handle right after.
        using (IBlackboard lt_PeerIdBlackboard = mt_BlackboardManager.Get(k_ClassPath<CtS.TorrentManager.PeerId>.FN))
          lt_PeerIdBlackboard.Set(null, mt_TorrentClient.PeerId, mt_ChangeExpiration);
        mt_Logger.Info("Client Peer Id : " + k_ClassPath<CtS.TorrentManager.PeerId>.FN + " = [" + mt_TorrentClient.PeerId + "]");

        if (synchronizedTasks)
        {
          // Torrent entries react to inserts, deletes and updates, while peer entries react only
          // to deletes and updates. After subscribing, onTorrentChange is called once directly so
          // entries already on the blackboard are applied; the handler ignores those arguments.
          mt_BlackboardManager.AddChangeHandler(
            k_ClassPath<StC.TorrentManager.Torrents>.FP,
            e_BlackboardChangeType.ValueInsert | e_BlackboardChangeType.ValueDelete | e_BlackboardChangeType.ValueUpdate,
            onTorrentChange);

          mt_BlackboardManager.AddChangeHandler(
            k_ClassPath<StC.TorrentManager.Peers>.FP,
            e_BlackboardChangeType.ValueDelete | e_BlackboardChangeType.ValueUpdate,
            onPeerChange);

          // Startup sync
          onTorrentChange(mt_ClientStateBlackboard.Id, mt_ClientStateBlackboard.GetPrefix(),
            e_BlackboardChangeType.ValueInsert | e_BlackboardChangeType.ValueDelete | e_BlackboardChangeType.ValueUpdate,
            k_ClassPath<StC.TorrentManager.Torrents>.CN, null, null);
        }

        // The first tick is due immediately, then every 15 seconds.
        mt_SchedulerEvent = mt_Scheduler.AddPeriodicEvent(timerTick, null, DateTime.UtcNow,
          TimeSpan.FromSeconds(15));

        // Looked up late, so a missing broker only fails here and is handled by the catch below.
        mt_EventBroker = sl.FindThrow<IEventBroker>();
        mt_EventBroker.AddHandler(UpdatePeersEventName, updatePeersHandler);

        mt_Logger.Info("TorrentClient thread is up and running.");
      }
      catch (Exception e)
      {
        // Any startup failure ends the thread after logging and withdrawing the ITorrentManager
        // registration; mt_TorrentManager keeps whatever was assigned before the failure, possibly
        // null.
        mt_Logger.Error(e, "Error occurred while instantiating torrent client: {0}", e.Message);
        mt_ServiceLocator?.TryUnregister<ITorrentManager>(this);
      }
    }

    #region Event Handling

    /// <summary>
    /// The change details are ignored; every peer entry is reprocessed.
    /// </summary>
    private void onPeerChange(int blackboardId, string prefix, e_BlackboardChangeType type, string key,
      r_Expirable? oldValue, r_Expirable? newValue)
    {
      mt_Logger.Trace("EVENT : onPeerChange received.");
      updatePeers(null);
    }

    private void updatePeersHandler(object sender, EventArgs e)
    {
      mt_Logger.Trace("EVENT : TorrentManager Event received.");
      updatePeers(null);
    }

    /// <summary>
    /// Reads every peer entry from the client-state blackboard. Each value must be a
    /// List&lt;k_TorrentPeerInfo&gt;; anything else throws inside the per-entry try, and only that
    /// entry is skipped.
    /// </summary>
    private void updatePeers(object _ = null)
    {
      foreach (var peerPair in mt_ClientStateBlackboard.FindAll(k_ClassPath<StC.TorrentManager.Peers>.CN + "\\."))
      {
        try
        {
          var possiblePeerInfosList = (List<k_TorrentPeerInfo>)peerPair.Value.Value;
          // Drops the Peers name and one separator character; for a key made of the name, a
          // separator and "abc", this yields "abc".
          var locatorMacAddress = peerPair.Key.Substring(k_ClassPath<StC.TorrentManager.Peers>.CN.Length + 1);
          var peerInfos = new List<KeyValuePair<string, Uri>>();

          foreach (var peerInfo in possiblePeerInfosList)
          {
            // Takes up to three addresses per peer (remote, local, IPv6) and drops empty ones;
            // each remaining address becomes its own pair with the same PeerId.
            var ipAddresses = new[] { peerInfo.RemoteIP, peerInfo.LocalIP, peerInfo.IPv6Address }
              .Where(_ => !string.IsNullOrEmpty(_));

            foreach (var ipAddress in ipAddresses)
              try
              {
                // This will use IPv4/IPv6 as appropriate
                var peerUri = CreatePeerUri(ipAddress, peerInfo.Port);

                peerInfos.Add(new KeyValuePair<string, Uri>(
                  peerInfo.PeerId,
                  peerUri
                ));
              }
              catch (Exception ex)
              {
                // An address that cannot form a URI is logged and skipped, and the peer's other
                // addresses are still tried.
                mt_Logger.Info(ex, "Failed to construct a valid URI from peer {0}" + Environment.NewLine + "{1}", ipAddress, ex.Message);
              }
          }

          try
          {
            // Add peers to client
            mt_TorrentClient.AddPeers(locatorMacAddress, peerInfos);
            if (mt_Logger.IsDebugEnabled) mt_Logger.Debug("AddPeers : {0}", string.Join(", ", peerInfos.Select(_ => $"({_.Key} => {_.Value})").ToArray()));
          }
          catch (ArgumentOutOfRangeException)
          {
            // ArgumentOutOfRangeException from AddPeers is taken to mean the client has not
            // started, and is logged at Info level.
            mt_Logger.Info("Client was not started when adding peers : " + locatorMacAddress);
          }
        }
        catch (Exception ex)
        {
          mt_Logger.Error(ex, "Exception encountered while updating torrent peers: " + ex.Message);
        }
      }
    }

    private static Uri CreatePeerUri(string ipAddress, int port)
    {
      if (!IPAddress.TryParse(ipAddress, out var ip) || ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
      {
        return new Uri($"ipv4://{ipAddress}:{port}");
      }

      return new Uri($"ipv6://[{ipAddress}]:{port}");
    }

    /// <summary>
    /// Ignores the change details and rebuilds the task list from every torrent entry. DownloadDir
    /// is expanded on each task object as read, and entries that fail to cast are logged and left
    /// out. SyncTasks then receives the whole list, followed by a peer refresh so peers reach the
    /// client after task changes.
    /// </summary>
    private void onTorrentChange(int blackboardId, string prefix, e_BlackboardChangeType type, string key,
      r_Expirable? oldValue, r_Expirable? newValue)
    {
      mt_Logger.Debug("EVENT : onTorrentChange received.");
      var tasks = new List<k_TorrentTask>();
      foreach (var lt_KeyValuePair in mt_ClientStateBlackboard.FindAll(k_ClassPath<StC.TorrentManager.Torrents>.CN + "\\."))
      {
        try
        {
          k_TorrentTask torrentTask = (k_TorrentTask)lt_KeyValuePair.Value.Value;
          torrentTask.DownloadDir = mt_EnvironmentDescription.ExpandPath(torrentTask.DownloadDir);
          tasks.Add(torrentTask);
        }
        catch (Exception ex)
        {
          mt_Logger.Error(ex, "Exception encountered while resyncing torrent task state: " + ex.Message);
        }
      }

      try
      {
        mt_TorrentManager.SyncTasks(tasks);
        updatePeers(null);
      }
      catch (Exception ex)
      {
        mt_Logger.Error(ex, "Exception encountered while resyncing torrent task state: " + ex.Message);
      }
    }
    
    #endregion

    /// <summary>
    /// Scheduler callback that refreshes task states every 15 seconds.
    /// </summary>
    private void timerTick(object state)
    {
      mt_TorrentManager.RefreshStates();
    }

    /// <summary>
    /// Resolving ITorrentManager goes through getTorrentManager and can block for up to 60 seconds
    /// during startup; unknown types give null.
    /// </summary>
    public object FindService(Type ak_Type)
    {
      if (ak_Type == typeof(ITorrentManager))
        return getTorrentManager();

      if (ak_Type == typeof(TorrentClientStateManager))
        return mt_TorrentClientStateManager;

      return null;
    }

    #region IDisposable Methods

    /// <summary>
    /// Service registrations are withdrawn first so no new lookups reach this instance. A
    /// still-running worker is interrupted, and the broker and scheduler stop delivering events.
    /// The manager is then disposed before the client it wraps, and the blackboard handlers and
    /// client-state blackboard are released last. Each step is null-checked, so a repeated call
    /// skips what is already gone.
    /// </summary>
    public void Dispose()
    {
      if (mt_ServiceLocator != null)
      {
        mt_ServiceLocator.TryUnregister(mt_TorrentClientStateManager);
        mt_ServiceLocator.TryUnregister<ITorrentManager>(this);
        mt_ServiceLocator = null;
      }

      if (mt_Thread != null)
      {
        if (mt_Thread.IsAlive)
        {
          // Raises ThreadInterruptedException in the worker when it is, or next becomes, blocked
          // in a wait, sleep or join.
          mt_Thread.Interrupt();
        }
        mt_Thread = null;
      }

      mt_EventBroker?.RemoveHandler(UpdatePeersEventName, updatePeersHandler);
      mt_EventBroker = null;

      if (mt_Scheduler != null)
      {
        if (mt_SchedulerEvent != null)
        {
          mt_Scheduler.RemoveEvent(mt_SchedulerEvent);
          mt_SchedulerEvent = null;
        }
        mt_Scheduler = null;
      }

      if (mt_TorrentManager != null)
      {
        mt_TorrentManager.Dispose();
        mt_TorrentManager = null;
      }

      if (mt_TorrentClient != null)
      {
        mt_TorrentClient.Dispose();
        mt_TorrentClient = null;
      }

      mt_TorrentClientStateManager = null;

      if (mt_BlackboardManager != null)
      {
        mt_BlackboardManager.RemoveChangeHandler(onTorrentChange);
        mt_BlackboardManager.RemoveChangeHandler(onPeerChange);
        mt_PortProvider = null;
        mt_ClientStateBlackboard?.Dispose();
        mt_ClientStateBlackboard = null;
        mt_BlackboardManager = null;
      }
    }

    #endregion

    #region ITorrentManager Methods

    /// <summary>
    /// Every ITorrentManager member forwards to the manager returned by getTorrentManager and waits
    /// on startup the same way.
    /// </summary>
    event EventHandler<k_StateChangedEventArgs> ITorrentManager.StateChanged
    {
      add { getTorrentManager().StateChanged += value; }
      remove { getTorrentManager().StateChanged -= value; }
    }

    int ITorrentManager.NetworkPort => getTorrentManager().NetworkPort;

    void ITorrentManager.Add(k_TorrentTask ak_Task, EventWaitHandle ak_AbortEvent)
    {
      getTorrentManager().Add(ak_Task, ak_AbortEvent);
    }

    void ITorrentManager.ChangeDownloadPath(string ak_TaskId, string ak_DownloadPath)
    {
      getTorrentManager().ChangeDownloadPath(ak_TaskId, ak_DownloadPath);
    }

    k_TorrentTask ITorrentManager.Get(string ak_TaskId)
    {
      return getTorrentManager().Get(ak_TaskId);
    }

    k_TorrentPeerState ITorrentManager.GetState(string ak_TaskId)
    {
      return getTorrentManager().GetState(ak_TaskId);
    }

    bool ITorrentManager.Remove(string ak_TaskId)
    {
      return getTorrentManager().Remove(ak_TaskId);
    }

    bool ITorrentManager.Start(string ak_TaskId, EventWaitHandle ak_AbortEvent)
    {
      return getTorrentManager().Start(ak_TaskId, ak_AbortEvent);
    }

    bool ITorrentManager.Stop(string ak_TaskId)
    {
      return getTorrentManager().Stop(ak_TaskId);
    }

    IEnumerable<k_TorrentTask> ITorrentManager.Tasks => getTorrentManager().Tasks;

    #endregion

    #region Private Methods

    /// <summary>
    /// While the manager is null and wait is true, joins the worker for up to 60 seconds, then sets
    /// wait to whether the worker is still alive. If the worker has ended, successfully or not,
    /// wait becomes false and later calls return the field at once. If it is still running after 60
    /// seconds, the next call joins again. Without a worker, for example after Dispose, wait turns
    /// false immediately.
    /// </summary>
    private ITorrentManager getTorrentManager()
    {
      if (mt_TorrentManager == null)
      {
        if (wait)
        {
          if (mt_Thread != null)
          {
            mt_Thread.Join(TimeSpan.FromSeconds(60));
          }
          wait = mt_Thread != null && mt_Thread.IsAlive;
        }

      }
      return mt_TorrentManager;
    }
    #endregion
  }
}
