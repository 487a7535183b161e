using Dralevio.Common;

namespace SiteKiosk.Remote.Client.SiteKiosk
{
	public interface IGeoCoordinateWatcher
	{
        /// <summary>
        /// Starts monitoring for location information.
        /// </summary>
        /// <returns>Returns true if the watcher is successfully started.</returns>
        bool Start();
        /// <summary>
        /// Stops the acquisition of location data.
        /// </summary>
        void Stop();
        /// <summary>
        /// reports the last collected coordinates.
        /// </summary>
        /// <param name="location">The last collected location.</param>
        bool TryGetCurrentLocation(out k_GeoAddress location);
    }
}
