using System;
using System.Collections.Generic;
using Dralevio.Longinus.Client.Monitoring.Watchdog;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Monitoring
{
    public interface IAppTracker
    {
        IEnumerable<IApplicationInfo> GetAllInfos();
        IEnumerable<k_ApplicationConfiguration> All { get; }

        IEnumerable<IRule> GetTopMostWatchdogRules();

        void Add( k_ApplicationConfiguration ak_AppConfig );
        bool Remove( k_ApplicationConfiguration ak_AppConfig );
        /// <summary>
        /// Notificates the appTracker about custom ProductFeatures defined in the config
        /// </summary>
        /// <param name="as_AppName">AppName, which can be associated with an element of the appTracker</param>
        /// <param name="ae_ConfiguredFeatures">Configured ProductFeatures to apply</param>
        void NotifyConfiguredFeaturesChanged(string as_AppName, ClientProductFeatures ae_ConfiguredFeatures);

        /// <summary>
        /// Counterpart of NotifyConfiguredFeaturesChanged for the same application name.
        /// </summary>
        void NotifyConfiguredFeaturesRemoved(string as_AppName);

        /// <summary>
        /// Notificates the appTracker about custom configuration defined in a the config 
        /// </summary>
        /// <param name="as_AppName">AppName, which can be associated with an element of the appTracker</param>
        /// <param name="as_FilePath">Associated File Path</param>
        /// <param name="as_FileContent">Associated File Content</param>
        /// <param name="as_SetMethod">Dralevio, ReplaceFile or ReplaceGroup</param>
        void NotifyConfigurationChanged( string as_AppName, string as_FilePath, string as_FileContent, string as_SetMethod );
        /// <summary>
        /// Counterpart of NotifyConfigurationChanged; it takes only the application name.
        /// </summary>
        void NotifyConfigurationRemoved( string as_AppName );

        /// <summary>
        /// Null means no running-state stamp is available for appName. NotifyRunningState and
        /// RemoveRunningState take the same name.
        /// </summary>
        DateTime? GetRunningStateStamp( string appName );
        void NotifyRunningState( string appName );
        void RemoveRunningState( string appName );
    }
}
