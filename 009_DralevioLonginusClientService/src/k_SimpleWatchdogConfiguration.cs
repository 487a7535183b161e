/*
 * Configuration element that holds the list of applications the watchdog is configured with.
 */
using System.Collections.Generic;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Service
{
	[ConfigurationElement]
	public class k_SimpleWatchdogConfiguration
	{
		/// <summary>
		/// Entries are read as Application elements under Applications, typed from the Monitoring
		/// namespace.
		/// </summary>
		[ConfigurationProperty("Applications"), ConfigurationList("Application")]
		public List<Monitoring.k_ApplicationConfiguration> Applications { get; set; }
	}
}
