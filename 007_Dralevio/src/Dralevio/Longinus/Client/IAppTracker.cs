using System;
using System.Collections.Generic;
using Dralevio.Common;
using Dralevio.Longinus.Client.Monitoring;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// Singleton class allowing to track other applications on this client, by app configuration.
	/// </summary>
	public interface IAppTracker
    {
        event Action<IAppTracker, EventArgs<string, ClientProductFeatures>> ApplicationConfiguredFeaturesChanged;
        event Action<IAppTracker, EventArgs<string /* AppName */, string /* ConfigFilePath */, string /* ConfigFileContent */>> ApplicationConfigurationChanged;
        IEnumerable<IApplicationInfo> GetAllInfos();
        IEnumerable<k_ApplicationConfiguration> All { get; }
        void Add(k_ApplicationConfiguration ak_AppConfig);
		bool Remove(k_ApplicationConfiguration ak_AppConfig);
        void NotifyConfiguredFeaturesChanged(string as_AppName, ClientProductFeatures ae_ConfiguredFeatures);
        void NotifyConfiguredFeaturesRemoved(string as_AppName);
        void NotifyConfigurationChanged(string as_AppName, string as_FilePath, string as_FileContent, string as_SetMethod);
		void NotifyConfigurationRemoved(string as_AppName);
		/// <summary>
		/// Notifies that the tracked application is running.
		/// </summary>
		/// <param name="appName">Application name with which <see cref="IAppTracker.Add(k_ApplicationConfiguration)"/> was called.</param>
		void NotifyRunningState(string appName);
		/// <summary>
		/// Gets the time stamp of the running state of the tracked application.
		/// </summary>
		/// <param name="appName">Application name with which <see cref="IAppTracker.Add(k_ApplicationConfiguration)"/> was called.</param>
		/// <returns>If null, is not running, otherwise actual time of running state.</returns>
		DateTime? GetRunningStateStamp(string appName);
		/// <summary>
		/// Removes the running state of the tracked application.
		/// </summary>
		/// <param name="appName">Application name with which <see cref="IAppTracker.Add(k_ApplicationConfiguration)"/> was called.</param>
		void RemoveRunningState(string appName);

	}
}
