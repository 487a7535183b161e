/*
 * Editable environment description extended with settable product, configuration and license
 * directories and main and local configuration file paths.
 */
using Dralevio.Common;

namespace Dralevio.Longinus.Client
{
    public interface IProductEnvironmentDescription : IEditableEnvironmentDescription
    {
        string ProductDirectory { get; set; }
        string ProductConfigDirectory { get; set; }
        string ProductMainConfigFilePath { get; set; }
        string ProductLocalConfigFilePath { get; set; }
        string ProductLicenseDirectory { get; set; }
    }
}
