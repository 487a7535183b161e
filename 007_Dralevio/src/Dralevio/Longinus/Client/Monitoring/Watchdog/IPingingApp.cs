/*
 * Ping record for a process: ping count, nullable UTC time of the last ping, and the Process.
 */
using System;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    public interface IPingingApp
    {
        DateTime? LastPingUtc { get; set; }
        int Pings { get; set; }
        Process Process { get; set; }
    }
}
