/*
 * Builds per-application stream names as "App.<name>.<kind>", for example "App.Browser.Usage" for
 * the app "Browser". The name is inserted unchanged, so a name containing dots adds segments.
 */
namespace Dralevio.Longinus.Common.StatisticsSystem
{
	/// <summary>The names of the statistics streams kept for each application.</summary>
	public static class StatisticsStreamNames
	{
		public static string GetAppRunning(string as_AppName) => "App." + as_AppName + ".Running";
		public static string GetAppUsage(string as_AppName) => "App." + as_AppName + ".Usage";
		public static string GetAppSessions(string as_AppName) => "App." + as_AppName + ".Sessions";
		public static string GetAppCrashes(string as_AppName) => "App." + as_AppName + ".Crashes";
		public static string GetAppNavigations(string as_AppName) => "App." + as_AppName + ".Navigations";
	}
}
