using Dralevio.Common;
using Dralevio.Common.CommandExecution;

namespace Dralevio.Longinus.Client.Monitoring
{
    public interface IProductEnvironmentDescription : IEditableEnvironmentDescription
    {
        /// <summary>
        /// Each path is set independently; nothing here keeps the config, license or file paths
        /// inside ProductDirectory.
        /// </summary>
        string ProductDirectory { get; set; }
        /// <summary>
        /// should point to the "Config" directory, but may be overridden by local environment settings
        /// such as appCfg.config files
        /// </summary>
        string ProductConfigDirectory { get; set; }

        string ProductMainConfigFilePath { get; set; }
        string ProductLocalConfigFilePath { get; set; }
        string ProductLicenseDirectory { get; set; }
    }
}
