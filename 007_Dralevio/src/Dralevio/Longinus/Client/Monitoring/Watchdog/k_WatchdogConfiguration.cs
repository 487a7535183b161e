/*
 * Root watchdog configuration: a Rules list read from Rule elements, each a k_RuleConfiguration.
 * The list is null until assigned.
 */
using System.Collections.Generic;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    [ConfigurationElement]
    public class k_WatchdogConfiguration
    {
        private List<k_RuleConfiguration> mk_Rules;

        [ConfigurationProperty( "Rules" )]
        [ConfigurationList( "Rule" )]
        public List<k_RuleConfiguration> Rules
        {
            get { return mk_Rules; }
            set { mk_Rules = value; }
        }
    }
}
