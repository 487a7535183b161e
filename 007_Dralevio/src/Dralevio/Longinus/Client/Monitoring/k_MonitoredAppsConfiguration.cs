/*
 * Configuration root listing monitored applications, read from Application elements under
 * Applications; the list is null until assigned.
 */
using Dralevio.Configuration;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Monitoring
{
    [ConfigurationElement]
    public class k_MonitoredAppsConfiguration
    {
        [ConfigurationProperty("Applications")]
        [ConfigurationList("Application")]
        public List<k_ApplicationConfiguration> Applications { get; set; }
    }
}
