/*
 * Exposes the connected monitors as query instances, one per monitor, with resolution, color
 * depth, refresh rate and primary flag as properties. The monitor list comes from the monitor
 * helper and is cached for 15 minutes. Only the InstanceCount getter refreshes it, so
 * InstanceCount must be read before GetValue, which indexes the cached array directly.
 */
using System;
using System.Linq;
using Microsoft;
using SiteKiosk.Remote.Client.Instrumentation;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Longinus.Client.WmiExtension
{
	public class k_DisplayConfigurationWmiExtension : k_WmiExtensionBase
	{
		private readonly ILogger logger;
		private MonitorInfo[]    monitors;
		private readonly IMonitorHelper monitorHelper;
		/// <summary>
		/// MinValue makes the first RefreshMonitors call always fetch, since far more than 15
		/// minutes have elapsed since it.
		/// </summary>
		private DateTime         lastRefresh     = DateTime.MinValue;

		public k_DisplayConfigurationWmiExtension(ILogger logger, IMonitorHelper monitorHelper)
		{
			Requires.NotNull(monitorHelper, "monitorHelper");
			Requires.NotNull(logger, "logger");
			this.logger = logger;
			this.monitorHelper = monitorHelper;
		}

		private void RefreshMonitors()
		{
			// Calls within 15 minutes of the last fetch keep the cached array; a call 10 minutes
			// later returns without asking the helper.
			if (DateTime.UtcNow - this.lastRefresh < TimeSpan.FromMinutes(15))
			{
				return;
			}
			
			this.lastRefresh = DateTime.UtcNow;
			this.monitors = this.monitorHelper.GetMonitorInfo().ToArray();
		}

		public override int InstanceCount
		{
			get
			{
				this.RefreshMonitors();
				return this.monitors.Length;
			}
		}

		protected override object GetValue(int instanceNr, string propName)
		{
			Requires.Range(instanceNr < this.monitors.Length, "instanceNr");
			// Names match case-insensitively, and res_x and res_y are aliases of the horizontal
			// and vertical resolution.
			string lowerPropName = propName.ToLower();
			{
				if (lowerPropName == "verticalresolution")
				{
					return this.monitors[instanceNr].VerticalResolution;
				}
				if (lowerPropName == "horizontalresolution")
				{
					return this.monitors[instanceNr].HorizontalResolution;
				}
				if (lowerPropName == "res_y")
				{
					return this.monitors[instanceNr].VerticalResolution;
				}
				if (lowerPropName == "res_x")
				{
					return this.monitors[instanceNr].HorizontalResolution;
				}
				if (lowerPropName == "bitsperpixel")
				{
					return this.monitors[instanceNr].BitsPerPixel;
				}
				if (lowerPropName == "refreshrate")
				{
					return this.monitors[instanceNr].RefreshRate;
				}
				if (lowerPropName == "primary")
				{
					return this.monitors[instanceNr].Primary;
				}
			}
			this.logger.Debug("Could not get value \"{0}\" ({1})", new object[]
			{
				propName,
				base.Query
			});
			throw new Exception("Display has no '" + propName);
		}
	}
}
