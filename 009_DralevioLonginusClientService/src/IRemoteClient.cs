/*
 * Remote client contract: list application infos and top-most watchdog rules, and apply an
 * application's configuration.
 */
using System.Collections.Generic;
using Dralevio.Longinus.Common.Watchdog;

namespace Dralevio.Longinus.Client.Service
{
	public interface IRemoteClient
	{
		IEnumerable<IApplicationInfo> GetApplicationInfos();
		IEnumerable<IRule> GetTopMostWatchdogRules();
		void SetApplication(k_ApplicationConfiguration ak_AppConfig);
	}
}
