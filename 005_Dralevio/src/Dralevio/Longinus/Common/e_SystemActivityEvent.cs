namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// Session and activity events of the machine, its users and the tracked applications. The
	/// ranges matter: the session information routes an event by the range it falls in (system,
	/// recovery, user, application). Names that stand for the same event share one value.
	/// </summary>
	public enum e_SystemActivityEvent
	{
		// System events: SYSTEM_Boot .. SYSTEM_Watchdog
		SYSTEM_Boot = 0,
		SYSTEM_Shutdown = 1,
		WindowsShutDown = SYSTEM_Shutdown,
		SYSTEM_Resume = 2,
		SYSTEM_Suspended = 3,
		Remote_Login = 4,
		Remote_Logout = 5,
		MachineDeactivated = 6,
		Debug_ModeActivated = 7,
		Debug_ModeLeft = 8,
		SYSTEM_Watchdog = 9,

		// Recovery events: Recovery_TorrentMissing .. Recovery_Removed
		Recovery_TorrentMissing = 20,
		Recovery_PerformanceIssue = 21,
		Recovery_Removed = 22,

		// User events: UserLogin .. DebugModeLeft
		UserLogin = 40,
		UserLogon = UserLogin,
		UserLogout = 41,
		UserLogoff = UserLogout,
		SessionLoggedIn = 42,
		SessionLoggedOut = 43,
		DebugModeActivated = 44,
		DebugModeEntered = 45,
		DebugModeLeave = 46,
		DebugModeLeft = 47,

		// Application events: AppStarted .. AppCrashed
		AppStarted = 60,
		ApplicationLaunched = AppStarted,
		AppRunning = AppStarted,
		e_SK_SessionOpen = AppStarted,
		AppClosed = 61,
		ApplicationTerminated = AppClosed,
		AppStopped = AppClosed,
		e_SK_SessionClose = AppClosed,
		AppIdle = 62,
		e_ScreenSaverBegin = AppIdle,
		AppUsed = 63,
		e_ScreenSaverEnd = AppUsed,
		AppUserLogon = 64,
		AppUserLogoff = 65,
		e_SK_SessionChangeTS = 66,
		AppCrashed = 69,
		ApplicationAlertedCritical = AppCrashed,

		MaintenanceScreenActivated = 80,
		MaintenanceScreenDeactivated = 81
	}
}
