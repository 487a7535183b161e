/*
 * Public-field settings for watching one executable, with defaults for the memory limit, timeout
 * and startup time.
 */
using System.IO;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    public class SimpleWatchdogConfiguration
    {
        public string ExecutablePath = string.Empty;
        public string CommandLine = string.Empty;
        public string WorkingDirectory = string.Empty;
        public int MemoryWorkingSetMaxRestartLimit = 500000000; // 500MB
        public int TimeoutInSeconds = 5;
        public int StartupTimeInMs = 10000;

        public SimpleWatchdogConfiguration()
        { }

        /// <summary>
        /// WorkingDirectory stays empty here; only the two-argument constructor derives it.
        /// </summary>
        public SimpleWatchdogConfiguration( string executablePath )
        {
            ExecutablePath = executablePath;
        }

        public SimpleWatchdogConfiguration( string executablePath, string commandLine )
        {
            this.ExecutablePath = executablePath;
            // Takes the directory part of the path. For example, Tools\run.exe gives Tools, and a
            // bare file name such as run.exe gives an empty string.
            this.WorkingDirectory = Path.GetDirectoryName( executablePath );
            this.CommandLine = commandLine;
        }
    }
}
