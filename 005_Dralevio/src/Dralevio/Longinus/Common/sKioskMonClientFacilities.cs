namespace Dralevio.Longinus.Common
{
	/// <summary>Facilities (sources) of the client's own log messages.</summary>
	public static class sKioskMonClientFacilities
	{
		public const string DbMaintenance = "DbMaintenance";
		public const string Logagent = "Logagent";
	}
}
