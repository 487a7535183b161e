using System;
using System.ServiceModel;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Service
{
  [ServiceContract]
  public interface IAppTrackerService
  {
    /// <summary>
    /// Checks whether a registration is available for a given hostapp name. A remote monitor may find a different name than the actual name sent upon registration.
    /// </summary>
    [OperationContract]
    bool IsRegistered(string appName);

    [OperationContract]
    void NotifyStarted(string as_AppName);

    [OperationContract]
    void NotifyClosed(string as_AppName);

    [OperationContract]
    void NotifyCrashed(string as_AppName);

    [OperationContract]
    void NotifyIdle(string as_AppName);

    [OperationContract]
    void NotiryIdleResumed(string as_AppName);

    [OperationContract]
    void NotifyEvent(string as_AppName, e_SystemActivityEvent ae_Event);

    [OperationContract]
    void NotifyConfiguredFeaturesChanged(string as_AppName, ClientProductFeatures ae_ConfiguredFeatures);

    [OperationContract]
    void NotifyConfiguredFeaturesRemoved(string as_AppName);

    [OperationContract]
    void NotifyConfigurationChanged(string as_AppName, string as_FilePath, string as_SetMethod);

    [OperationContract]
    DateTime? GetRunningStateStamp(string appName);

    [OperationContract]
    void NotifyRunningState(string appName);

    [OperationContract]
    void RemoveRunningState(string appName);

    [OperationContract]
    void NotifyConfigurationRemoved(string as_AppName);
  }
}
