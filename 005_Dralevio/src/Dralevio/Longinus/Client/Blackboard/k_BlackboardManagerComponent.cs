/*
 * Opens a SQLite blackboard database at a configured path, publishes it as IBlackboardManager and
 * creates the "Command" and "Dralevio.SetConfigParam" client jobs that write to it. Initialize
 * also schedules an hourly removal of expired items, using the locator's scheduler or, when none
 * is found, one it creates and starts itself. While active, the component listens for registration
 * changes; when a registration is removed, it deletes "deleteme" items from the CtS, Local and StC
 * boards and clears StC's applied version. Dispose reverses Initialize: it unregisters the
 * manager, detaches from the proxy job creator, removes the event, stops an owned scheduler and
 * disposes the manager.
 */
using System;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using NLog;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.Serialization;
using Dralevio.Data.Collections.SpecializedT;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common.Blackboard;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Blackboard
{
  [ComponentConfigurationType(typeof(k_Arguments))]
  public class k_BlackboardManagerComponent : IComponent, IClientJobCreator, IActivatable
  {
    /// <summary>
    /// One static logger, shared by every instance of the component.
    /// </summary>
    private static readonly Logger mk_Logger = LogManager.GetLogger ("Dralevio::Longinus::Monitoring"); 

    private IServiceLocator mo_ServiceLocator;

    private k_SQLiteBlackboardManager mo_BlackboardManager;
    private IProxyClientJobCreator mo_IProxyClientJobCreator;
    private IClientRegistration mo_IClientRegistration;
    private IScheduler mo_IScheduler;
    /// <summary>
    /// True only when this component created the scheduler, so Dispose stops only a scheduler it
    /// owns.
    /// </summary>
    private bool mb_DisposeScheduler;
    private ICallbackSchedulerEvent mo_SchedulerEvent;
    private IEnvironmentDescription mo_EnvironmentDescription;

    #region XML Serialization Metadata

    // Type for XML (de-)serialization
    [XmlRoot ("Arguments", Namespace="http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_Arguments
    {
      /// <summary>
      /// The value is expanded through the environment description before use; a null value is
      /// rejected in Initialize.
      /// </summary>
      [XmlElement ("BlackboardDbFullName")]
      public string ms_BlackboardDbFullName;
    }

    #endregion

    /// <summary>
    /// The trigger argument is unused; the elapsed time is logged in whole seconds, truncated, so
    /// 1.9 s logs as 1.
    /// </summary>
    private void RemoveExpiredBlackboardItems(Object as_Trigger)
    {
      DateTime lk_Begin = DateTime.UtcNow;

      mk_Logger.Info ("RemoveExpiredBlackboardItems()");

      mo_BlackboardManager.RemoveExpired();

      mk_Logger.Info ("RemoveExpiredBlackboardItems() took {0} s", (int)(DateTime.UtcNow-lk_Begin).TotalSeconds);
    }

    public void Initialize (IServiceLocator ak_SvLocator, Object ak_Arguments)
    {
      Microsoft.Requires.NotNull (ak_Arguments, "ak_Arguments");
      if(ak_Arguments == null)
        throw new ArgumentNullException("ak_Arguments", "Arguments not set");

      // A different argument type gives null here and the ArgumentException below; the checks
      // throw before any field is set.
      k_Arguments lk_Args = ak_Arguments as k_Arguments;
      if(lk_Args == null)
        throw new ArgumentException("Expected a k_Arguments instance", "ak_Arguments");

      if (lk_Args.ms_BlackboardDbFullName == null)
        throw new ArgumentException("ms_BlackboardDbFullName not set", "ak_Arguments");

      mo_ServiceLocator = ak_SvLocator;

      IEnvironmentDescription loEnvDescr = ak_SvLocator.GetEnvironmentDescription();
      mo_EnvironmentDescription          = loEnvDescr;
      String lsBlackboardDbFullName      = loEnvDescr.ExpandPath (lk_Args.ms_BlackboardDbFullName);

      // Items are serialized through the binary formatter serializer factory, and the database is
      // expanded to its full path first.
      mo_BlackboardManager = k_SQLiteBlackboardManager.CreateForPath (
        ak_SvLocator.FindThrow<IDbFactoryCreator>().Create(),
        lsBlackboardDbFullName, 
        "Longinus monitoring", 
        k_SerializerFactory<k_FormatterBinarySerializer>.Instance,
        k_ClassPath<CtS>.FP // Although it makes sense to write CtS values in this subclass, due to some deletion and undeletion in the reconnect jobs, we allow Local and StC too (otherwise we get cleanup errors)
      );

      // The proxy job creator is optional; when one exists, this component is added so that its
      // Create is called for the supported job names.
      ak_SvLocator.TryFind(out mo_IProxyClientJobCreator);
      if(mo_IProxyClientJobCreator != null)
        mo_IProxyClientJobCreator.AddJobCreator(this);

      // The scheduler created here runs only for this component.
      if(!ak_SvLocator.TryFind(out mo_IScheduler))
      {
        mb_DisposeScheduler = true;
        mo_IScheduler = new k_Scheduler();
        mo_IScheduler.Start();
      }

      // The first cleanup runs five minutes after Initialize, then every 60 minutes.
      mo_SchedulerEvent = mo_IScheduler.AddPeriodicEvent(
        RemoveExpiredBlackboardItems,
        null,
        DateTime.UtcNow.AddMinutes(5),
        TimeSpan.FromMinutes(60));

      
      // The manager is also returned through FindService.
      mo_ServiceLocator.TryRegister<IBlackboardManager>(mo_BlackboardManager);
      mk_Logger.Info ("Initialize() done");
    }

    public Object FindService(Type ak_Type)
    {
      if(ak_Type == typeof(IBlackboardManager))
        return mo_BlackboardManager;
      return null;
    }

    /// <summary>
    /// Every step checks for null, so Dispose also works after a partial Initialize.
    /// </summary>
    public void Dispose()
    {
      if(mo_ServiceLocator != null)
        mo_ServiceLocator.TryUnregister<IBlackboardManager>(mo_BlackboardManager);
      mo_ServiceLocator = null;

      if (mo_IProxyClientJobCreator != null)
      {
        mo_IProxyClientJobCreator.RemoveJobCreator(this);
        mo_IProxyClientJobCreator = null;
      }

      if(mo_IScheduler != null)
      {
        if(mo_SchedulerEvent != null)
        {
          mo_IScheduler.RemoveEvent(mo_SchedulerEvent);
          mo_SchedulerEvent = null;
        }
        // A scheduler taken from the locator keeps running; only an owned one is stopped.
        if(mb_DisposeScheduler)
          mo_IScheduler.Stop();
      }
      mo_IScheduler = null;

      if(mo_BlackboardManager != null)
        mo_BlackboardManager.Dispose();
      mo_BlackboardManager = null;

      mo_EnvironmentDescription = null;
      mk_Logger.Info ("Dispose() done");
    }

    /// <summary>
    /// Uses the locator stored by Initialize, so it must come after Initialize and before Dispose.
    /// </summary>
    public void Activate()
    {
      if(IsActive)
        return;

      mo_IClientRegistration = mo_ServiceLocator.FindThrow<IClientRegistration>();
      mo_IClientRegistration.RegistrationChanged += this.RegistrationChanged;
    }

    public void Deactivate()
    {
      if(!IsActive)
        return;
      mo_IClientRegistration.RegistrationChanged -= this.RegistrationChanged;
      mo_IClientRegistration = null;
    }

    /// <summary>
    /// Active means subscribed to RegistrationChanged.
    /// </summary>
    public bool IsActive
    {
      get { return mo_IClientRegistration != null; }
    }

    /// <summary>
    /// A new array is built on each call; IsSupported compares against it with exact,
    /// case-sensitive string equality.
    /// </summary>
    public string[] SupportedJobs
    {
      get { return new String[] { "Command", "Dralevio.SetConfigParam" }; }
    }

    /// <summary>
    /// Both jobs share this component's blackboard manager; any other name returns null.
    /// </summary>
    public IClientJob Create(string as_Name)
    {
      if(as_Name == "Command")
        return new BlackboardClientJob (mo_BlackboardManager);

      if (as_Name == "Dralevio.SetConfigParam")
        return new k_ChangeConfigParamClientJob (mo_BlackboardManager, mo_EnvironmentDescription);

      return null;
    }

    public bool IsSupported(string as_Name)
    {
      return Array.IndexOf(SupportedJobs, as_Name) != -1;
    }

    private void RegistrationChanged(IClientRegistration ak_Registration, e_RegistrationChange ae_Change)
    {
      // a client's registration was deleted (either by itself or by operators or because the client was marked 
      // as cloned; cloned clients don't get removed)

      if (ae_Change != e_RegistrationChange.RegistrationRemoved)
        return;

      // Each board is obtained in a using block and disposed right after its removal.
      int lnDeletedCtS;
      using (IBlackboard toCtS = mo_BlackboardManager.Get (k_ClassPath<CtS>.FP))
        lnDeletedCtS = toCtS.RemoveAll ("deleteme");

      int lnDeletedLocal;
      int lnDeletedStC;
      using (IBlackboard toLocal = mo_BlackboardManager.Get (k_ClassPath<Local>.FP))
        lnDeletedLocal = toLocal.RemoveAll ("deleteme");

      using (IBlackboard toStC = mo_BlackboardManager.Get (k_ClassPath<StC>.FP))
      {
        // check if reconnect didnt complete
        lnDeletedStC = toStC.RemoveAll ("deleteme");
        // force reapplying of data that has been recieved from the server
        toStC.RemoveAppliedVersion();
      }

      // Logs the count removed from each board.
      mk_Logger.Debug ("Registration removed - deleteme items: CtS: {0} StC: {1}, Local: {2}", lnDeletedCtS, lnDeletedStC, lnDeletedLocal);
    }
  }
}
