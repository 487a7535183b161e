using System;
using System.ServiceModel;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Service
{
  [ServiceContract]
  public interface ISessionInformation
  {
    /// <summary>Notification when we have received an app event.</summary>
    event Action<string, e_SystemActivityEvent, DateTime> AppEvent;

    /// <summary>Endpoint for sending session information.</summary>
    /// <param name="as_SourceName">The user or service account name</param>
    /// <param name="ae_Event">The session event</param>
    [OperationContract]
    void SendSessionInformation(string as_SourceName, e_SystemActivityEvent ae_Event);

    /// <summary>Endpoint for sending a machine system session information.</summary>
    /// <param name="as_SourceName">The system name (i.e "KioskEngine")</param>
    /// <param name="ae_Event">The event (i.e "Started")</param>
    void SendSystemEvent(string as_SourceName, e_SystemActivityEvent ae_Event);

    /// <summary>Endpoint for sending a user-invloked activity event.</summary>
    /// <param name="as_FullUserName">The domain user username.</param>
    /// <param name="ae_Event">The activity name.</param>
    void SendUserEvent(string as_FullUserName, e_SystemActivityEvent ae_Event);

    /// <summary>Endpoint for sending the current date and time sessison information with activity <see cref="e_SystemActivityEvent" />.</summary>
    void SendAppEvent(string as_AppName, e_SystemActivityEvent ae_Event, bool ab_CreateLogMessage);

    /// <summary>Endpoint for sending the app event on the specifed date and time</summary>
    void SendAppEvent(DateTime ar_CreatedUtc, string as_AppName, e_SystemActivityEvent ae_Event, bool ab_CreateLogMessage);
  }

  public static class ISessionInformationExt
  {
    /// <summary>Sends an app event with the current date and time and creates a log message.</summary>
    public static void SendAppEvent(this ISessionInformation ak_Service, string as_AppName, e_SystemActivityEvent ae_Event)
    {
      ak_Service.SendAppEvent(as_AppName, ae_Event, true);
    }

    /// <summary>Sends an app event on the specified date and time and creates a log message.</summary>
    public static void SendAppEvent(this ISessionInformation ak_Service, DateTime ar_CreatedUtc, string as_AppName, e_SystemActivityEvent ae_Event)
    {
      ak_Service.SendAppEvent(ar_CreatedUtc, as_AppName, ae_Event, true);
    }
  }
}
