/*
 * Settings for one monitored application. The constructor sets the defaults, and UniqueName is
 * derived from Executable or DisplayName.
 */
using Dralevio.Configuration;
using Dralevio.Longinus.Common;
using System.IO;

namespace Dralevio.Longinus.Client.Monitoring
{
    [ConfigurationElement]
    public class k_ApplicationConfiguration
    {
        public k_ApplicationConfiguration()
        {
            Start = true;
            StartTopMost = false;
            StartMaximized = false;
            // RestartCheckTimeInS and MinFailuresInTime default to -1, not 0, until configuration
            // or code sets them.
            RestartCheckTimeInS = -1;
            MinFailuresInTime = -1;
            ScrSvrForUsage = false;
            SendSessionCommands = true;
            ConfiguredFeatures = ClientProductFeatures.All;
        }

        [ConfigurationProperty]
        public string Arguments { get; set; }
        [ConfigurationProperty]
        public string Executable { get; set; }
        [ConfigurationProperty]
        public int MinFailuresInTime { get; set; }
        [ConfigurationProperty]
        public string DisplayName { get; set; }
        [ConfigurationProperty]
        public int RestartCheckTimeInS { get; set; }
        [ConfigurationProperty]
        public bool ScrSvrForUsage { get; set; }
        [ConfigurationProperty]
        public bool SendSessionCommands { get; set; }
        [ConfigurationProperty]
        public bool Start { get; set; }
        [ConfigurationProperty]
        public bool StartMaximized { get; set; }
        [ConfigurationProperty]
        public bool StartTopMost { get; set; }
        /// <summary>
        /// Unlike the other properties it carries no ConfigurationProperty attribute; its default,
        /// All, comes from the constructor and can be changed in code.
        /// </summary>
        public ClientProductFeatures ConfiguredFeatures { get; set; }

        public string UniqueName
        {
            // A null Executable gives DisplayName. Otherwise the directory and extension are
            // stripped, so Apps\Viewer.exe gives Viewer. An empty Executable gives an empty name,
            // not DisplayName.
            get { return Executable == null ? DisplayName : Path.GetFileNameWithoutExtension(Executable); }
        }
    }
}
