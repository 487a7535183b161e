using System;

namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// Features of the client product that an application configures or a licence allows.
	/// All is the value of an application that has not read its own features yet.
	/// </summary>
	[Flags]
	public enum ClientProductFeatures : long
	{
		None = 0,
		EnforceDesktopWallpaperSetting = 0x1,
		DisallowLogFilesDeletion = 0x2,
		AllowDisplaySwitching = 0x4,
		EnforceNightlyReboot = 0x8,
		ReportedScheduleDetails = 0x10,
		AllowScreenshots = 0x20,
		AllowVirtualKeyboard = 0x40,
		DesktopBackupPrimaryUser = 0x80,
		DesktopCleanupPrimaryUser = 0x100,
		AllowTrayIconControl = 0x200,
		AllowUrlOpeningResponses = 0x400,
		All = long.MaxValue
	}
}
