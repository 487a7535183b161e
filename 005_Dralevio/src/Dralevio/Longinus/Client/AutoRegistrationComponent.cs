/*
 * Watches a configured folder for one login file whose name is expanded from user variables, reads
 * it as camel-case JSON and hands the resulting registration data to the client registrator,
 * deleting the file once registration succeeds. Initialize must run before Activate, because
 * Activate uses the arguments and the service locator it stores. File-system events reach
 * ReadAndProcessLoginFile through ProcessLoginFile under a lock, while scheduled retries call it
 * directly. A failed registration is retried through a one-time scheduler event whose delay
 * doubles up to a cap. A private status object, registered in the service locator, exposes whether
 * login data exists, whether registration is running and the failure count.
 */
using System;
using System.Net.NetworkInformation;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Xml.Serialization;
using Microsoft;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Net;
using SiteKiosk.Remote.Primitives.AutoRegistration;
using System.Threading;
using MachineRegistrationData = SiteKiosk.Remote.Primitives.AutoRegistration.MachineRegistrationData;

namespace Dralevio.Longinus.Client
{
  /// <summary>
  /// The attribute names AutoRegistrationComponentArguments as the configuration type, and
  /// Initialize casts its argument object to that type.
  /// </summary>
  [ComponentConfigurationType(typeof(AutoRegistrationComponentArguments))]
  public class AutoRegistrationComponent : IComponent, IActivatable
  {
    private ILogger mk_Log;
    /// <summary>
    /// Retry delays run 2, 4, 8, 16 and 32 minutes, then stay at 60: doubling 32 gives 64, which
    /// ms_IntervalRetryDelay caps.
    /// </summary>
    private static readonly TimeSpan ms_InitialRetryDelay = new TimeSpan(0, 2, 0);
    private static readonly TimeSpan ms_IntervalRetryDelay = new TimeSpan(0, 60, 0);

    // Watches for new login-<ComputerName>.xml files
    private FileSystemWatcher mo_FsWatcher;
    private AutoRegistrationComponentArguments mo_Arguments;
    private IClientRegistrator mo_Registrator;
    private IServiceLocator mo_SvLocator;
    /// <summary>
    /// Reset to the initial two minutes on activation, on an unreadable file and on a successful
    /// registration.
    /// </summary>
    private TimeSpan m_CurrentRetryDelay;
    private RegistrationStatus mo_Status;
    /// <summary>
    /// Only one pending retry is tracked; each RescheduledRetryRegistration call overwrites this
    /// handle.
    /// </summary>
    private ICallbackSchedulerEvent mo_RetryRegistrationEvent;

    public void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
    {
      // A different argument type makes this cast throw; a null argument is stored and fails
      // later, when Activate reads Path.
      mo_Arguments = (AutoRegistrationComponentArguments)ak_Arguments;

      mo_SvLocator   = ak_SvLocator;
      mo_Registrator = mo_SvLocator.FindThrow<IClientRegistrator>();
      mo_Status      = new RegistrationStatus();
      // Dispose unregisters this same instance.
      mo_SvLocator.Register<IClientAutoRegistrationStatus>(mo_Status);
      mk_Log = mo_SvLocator.FindThrow<ILoggerFactory>().Create("MonitoringClient");
    }

    public bool IsActive
    {
      // Whether the component is active depends only on the watcher existing, so Deactivate must
      // null the field.
      get { return mo_FsWatcher != null; }
    }
      
    public void Activate()
    {
      if (IsActive)
        return;

      // If the login file already exists, SetupFsWatcher schedules its processing and leaves event
      // raising off until that processing ends.
      mo_FsWatcher = SetupFsWatcher(mo_Arguments.Path, mo_Arguments.FileName);
      // Set after the watcher is created; the startup retry uses its own fixed 15 seconds, not
      // this field.
      m_CurrentRetryDelay = ms_InitialRetryDelay; // delay on new arrival of file will reset to the initial value
    }

    public void Deactivate()
    {
      if (!IsActive)
        return;

      // Raising stops before disposal; ReadAndProcessLoginFile notices the replaced field and
      // skips re-enabling a disposed watcher.
      mo_FsWatcher.EnableRaisingEvents = false;
      mo_FsWatcher.Dispose();
      mo_FsWatcher = null;

      // Removes a pending retry and, if it is running, waits up to ten seconds for it to finish.
      RemoveRetryRegistrationEvent();
    }

    public object FindService(Type serviceType)
    {
      // Exposes nothing through this lookup; the status is registered directly in Initialize.
      return null;
    }

    private FileSystemWatcher SetupFsWatcher(String as_Path, String as_FileName)
    {
      Requires.NotNullOrEmpty(as_Path, "as_Path");
      Requires.NotNullOrEmpty (as_FileName, "as_FileName");

      var environmentDescription = mo_SvLocator.FindThrow<IProductEnvironmentDescription>();

      // The directory is created when missing, because a FileSystemWatcher cannot be constructed
      // on a path that does not exist.
      var lsPath         = environmentDescription.ExpandPath (as_Path);

      if (!Directory.Exists (lsPath))
        Directory.CreateDirectory (lsPath);

      var lsFileName     = environmentDescription.ExpandUserVariables (as_FileName); // e.g.  login-"username"-"computername".xml

      // The expanded file name is the filter, so only that one name raises events.
      FileSystemWatcher loFsWatcher = new FileSystemWatcher (lsPath, lsFileName);
      loFsWatcher.Created += FsWatcher_Created;  // catches registration via explorer
      loFsWatcher.Renamed += FsWatcher_Renamed;  // catches registration via cmd.exe
      // The Changed handler processes only genuine content changes.
      loFsWatcher.Changed += (o, e) => 
                              {
                                if (e.ChangeType != WatcherChangeTypes.Changed)
                                  return;

                                mk_Log.Info("File change detected");
                                ProcessLoginFile (e);
                              };
      // A deletion is processed too; reading the missing file fails, which resets the status to no
      // login data and re-enables events.
      loFsWatcher.Deleted += FsWatcher_Deleted;

      mk_Log.Info("set up filewatcher for {0}", Path.Combine (lsPath, lsFileName));

      // if the loginfile exists at startup, process it
      string lsLoginFile = Path.Combine (lsPath, lsFileName);
      // An existing file is processed 15 seconds after setup through the scheduler; by then
      // Activate has stored the watcher that ReadAndProcessLoginFile needs.
      if (File.Exists (lsLoginFile))
        RescheduledRetryRegistration (TimeSpan.FromSeconds (15), lsLoginFile);
      else
        loFsWatcher.EnableRaisingEvents = true;

      return loFsWatcher;
    }

    /// <summary>
    /// Each of these handlers checks its change type, logs it and passes the event to
    /// ProcessLoginFile.
    /// </summary>
    private void FsWatcher_Created(object sender, FileSystemEventArgs e)
    {
      if (e.ChangeType != WatcherChangeTypes.Created) // applies to deleting or changing the content
        return;

      mk_Log.Info("File creation detected");

      ProcessLoginFile (e);
    }

    private void FsWatcher_Renamed(object sender, RenamedEventArgs e)
    {
      if (e.ChangeType != WatcherChangeTypes.Renamed)
        return;

      mk_Log.Info("File rename detected");

      ProcessLoginFile(e);
    }

    private void FsWatcher_Deleted(object sender, FileSystemEventArgs e)
    {
      if (e.ChangeType != WatcherChangeTypes.Deleted)
        return;

      mk_Log.Info("File deleted detected");

      ProcessLoginFile(e);
    }


    /// <summary>
    /// Turns raising off, waits briefly, cancels any pending retry, and then reads the file while
    /// holding the status lock.
    /// </summary>
    private void ProcessLoginFile(FileSystemEventArgs e)
    {
      mk_Log.Info("Reading login file");

      mo_FsWatcher.EnableRaisingEvents = false; // while we are processing the file, no more events

      // it seems that a very brief modification like setting the hidden flag is
      // read by the explorer and the file is locked and SiteKioks is unable to lock it
      // therefore we wait
      Thread.Sleep (200);
      // Cancelling here keeps a scheduled retry from reading the same file alongside this
      // event-driven read.
      RemoveRetryRegistrationEvent();

      lock (mo_Status) // events may come on several threads at once (Mono): one reading at a time
        ReadAndProcessLoginFile(e.FullPath);
    }

    private void ReadAndProcessLoginFile(string as_LoginFile)
    {    
      // The watcher is taken once; if it is null, the component was deactivated, and a late retry
      // exits here without doing anything.
      FileSystemWatcher lo_Watcher = mo_FsWatcher;
      if (lo_Watcher == null)
        return;

      // The host name is used as the display name when the file gives none.
      string         lsMachineName = GetLocalMachineName ();
      RegistrationData loNewClient;
      // An unreadable or missing file schedules no retry: the delay resets, login data is reported
      // absent and watching resumes.
      if (!TryCreateRegistrationData (as_LoginFile, lsMachineName, TimeZoneInfo.Local, out loNewClient))
      {
        m_CurrentRetryDelay = ms_InitialRetryDelay;
        mo_Status.SetLoginDataAvailable (false);
        if (lo_Watcher == mo_FsWatcher) // not deactivated (and disposed) meanwhile
          lo_Watcher.EnableRaisingEvents = true;
        return;
      }

      mo_Status.SetLoginDataAvailable (true);
      mo_Status.SetRegistrationRunning (true);

      try
      {
        // Blocks until the registrator's task completes; a failure inside it surfaces from Wait
        // and is handled by the outer catch.
        mo_Registrator.Register (loNewClient, true).Wait();

        try
        {
          // A failed delete is only logged, and the registration still counts as successful.
          File.Delete (as_LoginFile);
          mk_Log.Info("Deleting registration file {0}", as_LoginFile);
        }
        catch (Exception loEx)
        {
          mk_Log.Error(loEx, "Deleting registration file {0} failed: {1}", as_LoginFile, loEx.Message);
        }

        m_CurrentRetryDelay = ms_InitialRetryDelay;
        mo_Status.SetLoginDataAvailable (false);
        mo_Status.SetRegistrationRunning (false);
        mo_Status.SetFailCount (0);
      }
      catch (Exception loException)
      {
        // Each failure raises the fail count by one and schedules a retry with the current delay
        // before doubling it.
        mo_Status.SetRegistrationRunning (false);
        mo_Status.SetFailCount (mo_Status.FailCount + 1);

        mk_Log.Warn(loException, "Registration failed: {0}, retry in {1}", loException.Message, m_CurrentRetryDelay);

        RescheduledRetryRegistration (m_CurrentRetryDelay, as_LoginFile);

        // Example: a failure at a 16-minute delay schedules a retry in 16 minutes and sets the
        // next delay to 32.
        m_CurrentRetryDelay += m_CurrentRetryDelay;

        if (m_CurrentRetryDelay > ms_IntervalRetryDelay)
          m_CurrentRetryDelay = ms_IntervalRetryDelay;
      }

      // After a failure, events come back on while the retry is pending, so a new write to the
      // file restarts processing and cancels that retry.
      if (lo_Watcher == mo_FsWatcher)
        lo_Watcher.EnableRaisingEvents = true;
    }

    /// <summary>
    /// After removal, polls IsRunning up to 20 times at 500 ms, about ten seconds in all; the field
    /// is cleared even if the event is still running.
    /// </summary>
    private void RemoveRetryRegistrationEvent()
    {
      if (mo_RetryRegistrationEvent != null)
      {
        mo_SvLocator.FindThrow<IScheduler>().RemoveEvent(mo_RetryRegistrationEvent);

        // wait for the event to exit this thread (when executed just before removal)
        const int ln_MaxTrials = 20;
        for (int ln_Trial = 0; ln_Trial < ln_MaxTrials; ln_Trial++)
        {
          if (!mo_RetryRegistrationEvent.IsRunning)
            break;
          Thread.Sleep(500);
        }
      }
      mo_RetryRegistrationEvent = null;
    }

    private void RescheduledRetryRegistration (TimeSpan at_Delay, string as_LoginFile)
    {
      // The event captures the file path, is timed in UTC and calls ReadAndProcessLoginFile
      // without ProcessLoginFile's lock or pause.
      mo_RetryRegistrationEvent = mo_SvLocator.FindThrow<IScheduler>().AddOneTimeEvent(_ => ReadAndProcessLoginFile(as_LoginFile), null, DateTime.UtcNow + at_Delay);
    }

    private bool TryCreateRegistrationData(string as_UserFilePath, string as_HostOrIpAddress, TimeZoneInfo as_TimeZone, out RegistrationData ao_NewClient)
    {
      NewtonsoftJsonTextSerializer loSerializer = NewtonsoftJsonTextSerializer.CreateCamelCase(false);

      // Set first so that every false return leaves the out value null.
      ao_NewClient = null;

      MachineRegistrationData loRegistrationData = null;
      // Any open or parse error is logged and yields false, as does a null deserialization result.
      try
      {
        using (Stream loFileStream = File.OpenRead(as_UserFilePath))
          loRegistrationData = loSerializer.Deserialize<MachineRegistrationData>(loFileStream);
      }
      catch (Exception loException)
      {
        mk_Log.Warn(loException, "Loading login file failed: {0}", loException.Message);
      }

      if (loRegistrationData == null)
        return false;

      PostalAddress loPostalAddress = loRegistrationData.Location;

      // Example: an empty DisplayName in the file becomes the local host name; LicensedFeatures
      // always includes the bits of the fixed 0x7FF mask ORed with those from the file.
      ao_NewClient =  new RegistrationData
      {
        HostOrIpAddress      = loRegistrationData.ServerName,
        Port                 = loRegistrationData.Port,
        DisplayName          = string.IsNullOrEmpty(loRegistrationData.DisplayName) ? as_HostOrIpAddress : loRegistrationData.DisplayName,
        FolderPath           = loRegistrationData.FolderPath,
        ClientVersion        = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version,
        TimeZone             = as_TimeZone,
        Mobile               = loRegistrationData.Phone,
        PostalAddress        = loPostalAddress,
        RegistrationNotes    = loRegistrationData.Notes,
        LicensedFeatures     = (ClientProductFeatures)0x7FF | loRegistrationData.LicensedFeatures,
        ExistingNameBehaviour = default(e_AddMachineBehaviour),
        ValidateServerCertificate = loRegistrationData.ValidateServerCertificate,
        UserForRegistration  = loRegistrationData.UserForRegistration,
        UserForUnregistration = loRegistrationData.UserForUnregistration,
      };

      return true;
    }


    /// <summary>
    /// Gets the local DNS machine name. If the name doesn't seem to be available, return the netbios name
    /// </summary>
    private string GetLocalMachineName()
    {
      // Any exception from the DNS lookup falls back to ComputerName from the environment
      // description.
      try
      {
        return System.Net.Dns.GetHostName();
      }
      catch(Exception)
      {
        // if all fails... return the netbios name
        return mo_SvLocator.GetEnvironmentDescription().ComputerName;
      }
    }
    /// <summary>
    /// Unregisters the status, drops the locator, and stops and disposes the watcher.
    /// </summary>
    public void Dispose()
    {
      if(mo_SvLocator != null)
        mo_SvLocator.TryUnregister<IClientAutoRegistrationStatus>(mo_Status);
      mo_SvLocator = null;

      if (mo_FsWatcher != null)
      {
        mo_FsWatcher.EnableRaisingEvents = false;
        mo_FsWatcher.Dispose();
        mo_FsWatcher = null;
      }
    }

    /// <summary>
    /// Plain fields behind read-only properties; the component writes them through the setters, and
    /// readers use the interface.
    /// </summary>
    private sealed class RegistrationStatus : IClientAutoRegistrationStatus
    {
      bool isLoginDataAvailable;
      bool isRegistrationRunning;
      int  failCount;

      public bool IsLoginDataAvailable => isLoginDataAvailable;

      public void SetLoginDataAvailable (bool value)
      {
        isLoginDataAvailable = value;
      }

      public bool IsRegistrationRunning => isRegistrationRunning;

      public void SetRegistrationRunning (bool value)
      {
        isRegistrationRunning = value;
      }

      public int FailCount => failCount;

      public void SetFailCount (int value)
      {
        failCount = value;
      }
    }
  }

  /// <summary>
  /// Path and FileName are expanded in SetupFsWatcher, where FileName may also contain user
  /// variables.
  /// </summary>
  [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
  public class AutoRegistrationComponentArguments
  {
    [XmlElement("Path")]
    public string Path { get; set; }

    [XmlElement("FileName")]
    public string FileName { get; set; }
  }
}
