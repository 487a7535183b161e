// Stand-in for the location device (IGeoCoordinateWatcher): its position is the launcher's setting
// GeoPosition, "LATITUDE;LONGITUDE" in degrees. Without it the watcher does not start and knows
// no position.
using System.Globalization;
using Dralevio.Common;
using SiteKiosk.Remote.Client.SiteKiosk;

namespace ClientHost
{
	public sealed class GeoCoordinateWatcher : IGeoCoordinateWatcher
	{
		private readonly k_GeoAddress mk_Position;
		private bool mb_Started;

		public GeoCoordinateWatcher(string as_Position)
		{
			string[] lk_Parts = (as_Position ?? string.Empty).Split(';');
			if (lk_Parts.Length == 2 && double.TryParse(lk_Parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double ld_Latitude)
				&& double.TryParse(lk_Parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double ld_Longitude))
				mk_Position = new k_GeoAddress { Latitude = ld_Latitude, Longitude = ld_Longitude };
		}

		public bool Start() => mb_Started = mk_Position != null;

		public void Stop() => mb_Started = false;

		public bool TryGetCurrentLocation(out k_GeoAddress location)
		{
			location = mb_Started ? mk_Position : null;
			return location != null;
		}
	}
}
