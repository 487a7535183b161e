/*
 * Settings object whose HttpTeamRootUrl property is filled from the configuration entry of the
 * same name.
 */
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.FileSync
{
    [ConfigurationElement]
    public class FileSyncSettings
    {
        public FileSyncSettings()
        {
        }

        [ConfigurationProperty("HttpTeamRootUrl")]
        public string HttpTeamRootUrl { set; get; }
    }
}
