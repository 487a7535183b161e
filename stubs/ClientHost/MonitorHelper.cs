// Stand-in for the host's display helper (IMonitorHelper): the monitors of this machine's X display
// (DISPLAY) are the outputs xrandr lists as connected, with their resolution, current refresh rate
// and whether one is primary (none marked: the first), and the bits per pixel of the root window's
// depth that xdpyinfo tells. It needs both programs (x11-xserver-utils, x11-utils).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SiteKiosk.Remote.Client.Instrumentation;

namespace ClientHost
{
	public sealed class MonitorHelper : IMonitorHelper
	{
		public IEnumerable<MonitorInfo> GetMonitorInfo()
		{
			string ls_Screen = OsHelper.Run("xdpyinfo", string.Empty);
			string ls_Depth = Regex.Match(ls_Screen, @"depth of root window:\s+(\d+)").Groups[1].Value;
			Match lk_Format = Regex.Match(ls_Screen, @"depth " + ls_Depth + @", bits_per_pixel (\d+)");
			int li_Bits = int.Parse(lk_Format.Success ? lk_Format.Groups[1].Value : ls_Depth, CultureInfo.InvariantCulture);

			var lk_Monitors = new List<MonitorInfo>();
			MonitorInfo lk_Current = null;
			foreach (string ls_Line in OsHelper.Run("xrandr", "--query").Split('\n'))
			{
				Match lk_Output = Regex.Match(ls_Line, @"^\S+ connected( primary)? (\d+)x(\d+)\+");
				if (lk_Output.Success)
				{
					lk_Current = new MonitorInfo
					{
						HorizontalResolution = int.Parse(lk_Output.Groups[2].Value, CultureInfo.InvariantCulture),
						VerticalResolution = int.Parse(lk_Output.Groups[3].Value, CultureInfo.InvariantCulture),
						BitsPerPixel = li_Bits,
						Primary = lk_Output.Groups[1].Success
					};
					lk_Monitors.Add(lk_Current);
				}
				else if (ls_Line.Length > 0 && !char.IsWhiteSpace(ls_Line[0]))
					lk_Current = null;
				else if (lk_Current != null && Regex.Match(ls_Line, @"([\d.]+)\*") is Match lk_Rate && lk_Rate.Success)
					lk_Current.RefreshRate = (int)Math.Round(double.Parse(lk_Rate.Groups[1].Value, CultureInfo.InvariantCulture));
			}
			if (lk_Monitors.Count > 0 && !lk_Monitors.Any(m => m.Primary))
				lk_Monitors[0].Primary = true;
			return lk_Monitors;
		}
	}
}
