/*
 * Answers a query for the Windows Update notification level through the OS helper, supporting that
 * one property only.
 */
using System;
using Microsoft;
using SiteKiosk.Remote.Client;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Longinus.Client.WmiExtension
{
	public class k_WindowsUpdateWmiExtension : k_WmiExtensionBase
	{
		private readonly ILogger     logger;
		private readonly IOsHelper   osHelper;

		public k_WindowsUpdateWmiExtension(ILogger logger, IOsHelper osHelper)
		{
			Requires.NotNull(osHelper, "osHelper");
			Requires.NotNull(logger, "logger");
			this.logger = logger;
			this.osHelper = osHelper;
		}

		private int GetUpdateNotificationLevel()
		{
			try
			{
				return this.osHelper.GetUpdateNotificationLevel();
			}
			catch (Exception ex)
			{
				this.logger.Info(ex, "Error getting GetUpdateNotificationLevel: " + ex.Message);
				// A failed lookup is logged and reported as -1 instead of passing the exception on
				// to the query.
				return -1;
			}
		}

		protected override object GetValue(int instanceNr, string propName)
		{
			if (propName.ToLower() == "updatenotificationlevel")
			{
				return this.GetUpdateNotificationLevel();
			}
			// Any other property name is logged with the current query and then rejected with an
			// exception.
			this.logger.Debug("Could not get value \"{0}\" ({1})", new object[]
			{
				propName,
				base.Query
			});
			throw new Exception("Display has no '" + propName);
		}
	}
}
