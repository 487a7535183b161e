/*
 * Turns session activity events into message-log entries, queued session events, statistics data
 * points and .NET events. SendSessionInformation sorts an event into system, user or application
 * handling by enum ranges. Each handler picks a message, a log type and a level, writes to the
 * message log and enqueues a k_SessionEventInfo in the event store. A failed log write is logged
 * and does not stop the enqueue. Application events also update the running, usage, session and
 * crash statistics streams and raise AppEvent, while user events raise UserEvent. A message-log
 * subscription separately counts navigation messages as statistics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NLog;
using Dralevio.Common;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Logging;
using Dralevio.Longinus.Common.StatisticsSystem;
using SiteKiosk.Remote.Client;
using SiteKiosk.Remote.Primitives;
using SiteKiosk.Remote.Primitives.Session;

namespace Dralevio.Longinus.Client.SessionInformation
{
	public class SessionInformationManager : ISessionInformation, IDisposable
	{
		public const string Facility = "SessionInformationManager";
		public static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private ILogManager mv_MessageLog;
		private SessionEventStorage mv_EventStore;
		private readonly IStatisticsManager m_StatisticsManager;

		/// <summary>
		/// Raised after an application event is enqueued and its statistics are recorded, carrying
		/// the creation time that was passed in.
		/// </summary>
		public event Action<(string, e_SystemActivityEvent, DateTimeOffset)> AppEvent;
		public event Action<(string, e_SystemActivityEvent)> UserEvent;

		public SessionInformationManager(ILogManager messageLog, SessionEventStorage eventStore, IStatisticsManager statistics)
		{
			Microsoft.Requires.NotNull(messageLog, nameof(messageLog));
			Microsoft.Requires.NotNull(eventStore, nameof(eventStore));
			Microsoft.Requires.NotNull(statistics, nameof(statistics));

			m_StatisticsManager = statistics;
			mv_EventStore = eventStore;
			mv_MessageLog = messageLog;
			// The subscription feeds OnMessageWritten for the manager's whole lifetime, and
			// Dispose removes it.
			mv_MessageLog.MessageWritten += OnMessageWritten;
		}

		public void SendSessionInformation(String sourceName, e_SystemActivityEvent evnt)
		{
			try
			{
				Log.Info("[{0}]:Event:{1} from source {2}", Facility, evnt, sourceName);
				// The ranges depend on the declaration order of e_SystemActivityEvent, and the
				// system test runs first, so any value from MaintenanceScreenActivated upward is
				// handled as a system event.
				if ((evnt >= e_SystemActivityEvent.SYSTEM_Boot && evnt <= e_SystemActivityEvent.SYSTEM_Watchdog)
					  || (evnt >= e_SystemActivityEvent.Recovery_TorrentMissing && evnt <= e_SystemActivityEvent.Recovery_Removed)
					  || evnt >= e_SystemActivityEvent.MaintenanceScreenActivated)
				{
					SendSystemEvent(sourceName, evnt);
					return;
				}

				// Only values that fail the system test reach this user range.
				if (evnt >= e_SystemActivityEvent.UserLogin && evnt <= e_SystemActivityEvent.DebugModeLeft)
				{
					SendUserEvent(sourceName, evnt);
					return;
				}

				// An event outside all three ranges is dropped without logging or enqueuing.
				if (evnt >= e_SystemActivityEvent.AppStarted && evnt <= e_SystemActivityEvent.AppCrashed)
				{
					SendAppEvent(sourceName, evnt);
				}
			}
			catch (Exception exc)
			{
				// Exceptions from any handler are caught here, so callers of this entry point
				// never see them.
				Log.Warn(exc, "[{0}]:Exception {1}.", Facility, exc.Message);
			}
		}

		public void SendSystemEvent(String as_SourceName, e_SystemActivityEvent ae_Event)
		{
			string lc_Msg = null;
			// State-change and Information are the defaults; only the recovery cases below
			// override them.
			var lv_LogmessageType = e_LogMessageType.LogStateChange;
			var logLevel = e_LogLevel.Information;

			switch (ae_Event)
			{
				case e_SystemActivityEvent.SYSTEM_Shutdown:
					lc_Msg = "SessionManagment: The system was shut down.";
					break;

				case e_SystemActivityEvent.SYSTEM_Resume:
					lc_Msg = "SessionManagment: The system was resumed.";
					break;

				case e_SystemActivityEvent.SYSTEM_Boot:
					lc_Msg = "SessionManagment: The system was booted.";
					break;

				case e_SystemActivityEvent.Remote_Login:
					lc_Msg = "RemoteControlModule: A remote controller logged in.";
					break;

				case e_SystemActivityEvent.Remote_Logout:
					lc_Msg = "RemoteControlModule: A remote controller logged out.";
					break;

				case e_SystemActivityEvent.SYSTEM_Suspended:
					lc_Msg = "SessionManagment: The system was suspended.";
					break;

				case e_SystemActivityEvent.SYSTEM_Watchdog:
					lc_Msg = "SessionManagment: The system was shut down due to a watchdog event.";
					break;

				case e_SystemActivityEvent.Recovery_PerformanceIssue:
				{
					lc_Msg = "RecoveryModule: The startup process was skipped due to a slow system";
					lv_LogmessageType = e_LogMessageType.RecoveryAutoRecoveryPerformanceIssues;
					logLevel = e_LogLevel.Warning;
				}
				break;

				case e_SystemActivityEvent.Recovery_TorrentMissing:
				{
					// The source name is put into the message, so for this event it names the
					// missing file, not a sender.
					lc_Msg = String.Format("RecoveryModule: The client could not download a required file {0} from the tracker.", as_SourceName);
					lv_LogmessageType = e_LogMessageType.RecoveryAutoRecoveryTorrentMissing;
					logLevel = e_LogLevel.Error;
				}
				break;

				case e_SystemActivityEvent.Recovery_Removed:
				{
					lv_LogmessageType = e_LogMessageType.RecoveryAutoRecoveryFeaturesInhibited;
					lc_Msg = "RecoveryModule: The client operates in safe-mode, the iFrameUrl.html will be deleted in 24 hours.";
					logLevel = e_LogLevel.Warning;
				}
				break;

				case e_SystemActivityEvent.MaintenanceScreenActivated:
					lc_Msg = "SessionManagment: The maintenance screen was activated.";
					break;

				case e_SystemActivityEvent.MaintenanceScreenDeactivated:
					lc_Msg = "SessionManagment: The maintenance screen was deactivated.";
					break;

				// The two debug-mode cases return at once, with no log entry and no queued event.
				case e_SystemActivityEvent.Debug_ModeActivated:
					return;

				case e_SystemActivityEvent.Debug_ModeLeft:
					return;

				default:
					return;
			}

			var parameters = new Dictionary<string, string>(1)
			{
				{"SystemActivityEvent", ae_Event.ToString()}
			};
			// The write is guarded on its own, so the event is still enqueued below even when
			// logging throws.
			try
			{
				mv_MessageLog.Write((short) lv_LogmessageType, logLevel, Facility, lc_Msg, parameters);
			}
			catch (Exception exc)
			{
				Log.Warn(exc, "[{0}]:Exception {1}.", Facility, exc.Message);
			}

			// System events are enqueued but raise neither AppEvent nor UserEvent.
			mv_EventStore.Enqueue(new k_SessionEventInfo(as_SourceName, ae_Event));
		}

		public void SendUserEvent(String as_FullUserName, e_SystemActivityEvent ae_Event)
		{
			string lc_Msg;
			// Any event without a template returns here, so nothing is logged, enqueued or raised
			// for it.
			switch (ae_Event)
			{
				case e_SystemActivityEvent.UserLogin:
					lc_Msg = "SessionManagment: User {0} was logged client.";
					break;

				case e_SystemActivityEvent.UserLogout:
					lc_Msg = "SessionManagment: User {0} was logged out.";
					break;

				case e_SystemActivityEvent.DebugModeActivated:
					lc_Msg = "SessionManagment: User {0} entered the debug mode.";
					break;

				case e_SystemActivityEvent.DebugModeEntered:
					lc_Msg = "SessionManagment: User {0} entered the debug mode.";
					break;

				case e_SystemActivityEvent.DebugModeLeave:
					lc_Msg = "SessionManagment: User {0} left the debug mode.";
					break;

				case e_SystemActivityEvent.DebugModeLeft:
					lc_Msg = "SessionManagment: User {0} left the debug mode.";
					break;

				default:
					return;
			}

			var parameters = new Dictionary<string, string>(1)
			{
				{"SystemActivityEvent", ae_Event.ToString()}
			};
			try
			{
				// User events go through Notification with a fixed LogStateChange type; the user
				// name fills {0} in the template.
				mv_MessageLog.Notification((short)e_LogMessageType.LogStateChange, "SessionInformationManager", String.Format(lc_Msg, as_FullUserName), parameters);
			}
			catch (Exception exc)
			{
				Log.Warn(exc, "[{0}]:Exception {1}.", Facility, exc.Message);
			}

			// UserEvent is raised only after the event is enqueued, even if the notification above
			// failed.
			mv_EventStore.Enqueue(new k_SessionEventInfo(as_FullUserName, ae_Event));
			UserEvent?.Invoke((as_FullUserName, ae_Event));
		}

		public void SendDuplicateOfAppStarted(string appName)
		{
			// shouldLog is false, so the duplicate skips the message log but is still enqueued,
			// updates the statistics and raises AppEvent.
			SendActivityEvent(DateTime.UtcNow, appName, e_SystemActivityEvent.AppStarted, false);
		}

		public void SendDuplicateOfAppClosed(string appName)
		{
			SendActivityEvent(DateTime.UtcNow, appName, e_SystemActivityEvent.AppClosed, false);
		}

		public void SendAppEvent(String as_AppName, e_SystemActivityEvent ae_Event)
		{
			// Uses the current UTC time; the overload below takes a caller-supplied creation time.
			SendActivityEvent(DateTime.UtcNow, as_AppName, ae_Event, true);
		}

		public void SendAppEvent(String as_AppName, e_SystemActivityEvent ae_Event, DateTimeOffset created)
		{
			SendActivityEvent(created, as_AppName, ae_Event, true);
		}

		public void SendAppIdleEvent(string applicationName, int delayInSeconds)
		{
			SendActivityEvent(DateTime.UtcNow, applicationName, e_SystemActivityEvent.AppIdle, true, delayInSeconds);
		}

		internal void SendActivityEvent(DateTimeOffset created, String as_AppName, e_SystemActivityEvent ae_Event, bool shouldLog, int delayInSeconds = 0)
		{
			// Error is only the initial value; every case that does not return assigns its own
			// level.
			e_LogLevel lv_Level = e_LogLevel.Error;
			string lc_Msg;
			e_LogMessageType lv_MessageType;
			switch (ae_Event)
			{
				case e_SystemActivityEvent.AppStarted:
					lc_Msg = "SessionManagment: Application {0} was started.";
					lv_MessageType = e_LogMessageType.LogStart;
					lv_Level = e_LogLevel.Information;
					break;

				case e_SystemActivityEvent.AppClosed:
					lc_Msg = "SessionManagment: Application {0} was closed.";
					lv_MessageType = e_LogMessageType.LogStop;
					lv_Level = e_LogLevel.Information;
					break;

				case e_SystemActivityEvent.AppCrashed:
					lc_Msg = "SessionManagment: Application {0} has crashed.";
					lv_MessageType = e_LogMessageType.LogStop;
					lv_Level = e_LogLevel.Warning;
					break;

				case e_SystemActivityEvent.AppIdle:
					// With delayInSeconds 30 the message reads "...is idle. 30 seconds after
					// launch."; with 0 the shorter template is used, but the DelayInSeconds
					// parameter is still added, as "0".
					if (delayInSeconds > 0)
					{
						lc_Msg = "SessionManagment: Application [{0}] is idle. {1} seconds after launch.";
					}
					else
					{
						lc_Msg = "SessionManagment: Application [{0}] is idle.";
					}

					lv_MessageType = e_LogMessageType.TissueUsageIdle;
					lv_Level = e_LogLevel.Information;
					break;

				case e_SystemActivityEvent.AppUserLogon:
				case e_SystemActivityEvent.AppUserLogoff:
					// The enum name is put into the template directly, and {0} is filled with the
					// application name later.
					lc_Msg = "SessionManagment: Application {0}: " + ae_Event + ".";
					lv_MessageType = e_LogMessageType.LogStateChange;
					lv_Level = e_LogLevel.Information;
					break;

				case e_SystemActivityEvent.AppUsed:
					lc_Msg = "SessionManagment: Application {0} is used.";
					lv_MessageType = e_LogMessageType.TissueUsageEnded;
					lv_Level = e_LogLevel.Information;
					break;
				default:
					return;
			}

			if (shouldLog)
			{
				try
				{
					var parameters = new Dictionary<string, string>(1) { { "Application", as_AppName } };
					if (ae_Event == e_SystemActivityEvent.AppIdle)
					{
						parameters.Add("DelayInSeconds", delayInSeconds.ToString(CultureInfo.InvariantCulture));
					}

					// When the log supports timestamps, the entry is written with the event's
					// creation time rather than the time of writing.
					if (mv_MessageLog is IMessageLogWithTime messageLog)
					{
						// delayInSeconds is always passed to Format; templates without {1} ignore
						// it.
						messageLog.Write(created.UtcDateTime, (short)lv_MessageType, lv_Level, Facility, string.Format(lc_Msg, as_AppName, delayInSeconds), parameters);
					}
					else
					{
						mv_MessageLog.Write((short)lv_MessageType, lv_Level, Facility, string.Format(lc_Msg, as_AppName, delayInSeconds), parameters);
					}
				}
				catch (Exception exc)
				{
					Log.Warn(exc, "[{0}]:Exception {1}.", Facility, exc.Message);
				}
			}

			// The queued event and every statistics point below use the creation time converted to
			// UTC.
			mv_EventStore.Enqueue(new k_SessionEventInfo(created.UtcDateTime, as_AppName, ae_Event));
			// AppUsed counts one session and marks the app as running and in use; AppIdle keeps it
			// running but not in use; AppStarted marks it only as running; closed or crashed marks
			// it as neither, and a crash also adds one to the crash count. Logon and logoff add no
			// data.
			switch (ae_Event)
			{
				case e_SystemActivityEvent.AppUsed:
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppSessions(as_AppName), created.UtcDateTime, 1);
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppRunning(as_AppName), created.UtcDateTime, true);
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppUsage(as_AppName), created.UtcDateTime, true);
					break;

				case e_SystemActivityEvent.AppIdle:
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppRunning(as_AppName), created.UtcDateTime, true);
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppUsage(as_AppName), created.UtcDateTime, false);
					break;

				case e_SystemActivityEvent.AppStarted:
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppRunning(as_AppName), created.UtcDateTime, true);
					break;

				case e_SystemActivityEvent.AppCrashed:
				case e_SystemActivityEvent.AppClosed:
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppRunning(as_AppName), created.UtcDateTime, false);
					m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppUsage(as_AppName), created.UtcDateTime, false);
					if (ae_Event == e_SystemActivityEvent.AppCrashed)
					{
						m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppCrashes(as_AppName), created.UtcDateTime, 1);
					}
					break;
			}

			AppEvent?.Invoke((as_AppName, ae_Event, created));
		}

		public void Dispose()
		{
			// Unsubscribing stops the navigation counting; the event store and statistics manager
			// are left as they are.
			mv_MessageLog.MessageWritten -= OnMessageWritten;
			GC.SuppressFinalize(this);
		}

		private void OnMessageWritten(ILogMessage logMessage)
		{
			// Only navigation messages whose facility equals "NavigatedEventArgs", compared
			// without regard to case, are counted, each adding 1 at the message's UTC time.
			if (logMessage.Type == (short) e_LogMessageType.TissueUsageNavigated &&
			    string.Equals(logMessage.Facility, nameof(NavigatedEventArgs), StringComparison.OrdinalIgnoreCase))
			{
				m_StatisticsManager.AddDataNDefinition(StatisticsStreamNames.GetAppNavigations(nameof(NavigatedEventArgs)), logMessage.UtcTime, 1);
			}
		}
	}
}
