using System.Collections.Generic;

namespace SiteKiosk.Remote.Client.Instrumentation
{
	/// <summary>The host's view of the displays attached to this machine.</summary>
	public interface IMonitorHelper
	{
		IEnumerable<MonitorInfo> GetMonitorInfo();
	}

	/// <summary>A display: its resolution, colour depth, refresh rate and whether it is the primary one.</summary>
	public class MonitorInfo
	{
		public int HorizontalResolution { get; set; }
		public int VerticalResolution { get; set; }
		public int BitsPerPixel { get; set; }
		public int RefreshRate { get; set; }
		public bool Primary { get; set; }
	}
}
