/*
 * Describes one watchdog action from configuration: an ActionId, an ActionAlias, and named string
 * Arguments read from Argument entries with Name and Value. SubActions is a nested list of the
 * same type read from Action elements, so actions can form a tree of any depth.
 */
using System;
using System.Collections.Generic;
using Dralevio.Configuration;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    [ConfigurationElement]
    public class k_ActionConfiguration
    {
        private string ms_ActionId;
        private string ms_ActionAlias;
        /// <summary>
        /// These fields start null and are set only by assignment, so code reading Arguments or
        /// SubActions must allow for null.
        /// </summary>
        private Dictionary<string, string> mk_Arguments;
        private List<k_ActionConfiguration> mk_SubActions;

        [ConfigurationProperty( "ActionId" )]
        public string ActionId
        {
            get { return ms_ActionId; }
            set { ms_ActionId = value; }
        }

        [ConfigurationProperty( "ActionAlias" )]
        public string ActionAlias
        {
            get { return ms_ActionAlias; }
            set { ms_ActionAlias = value; }
        }

        [ConfigurationProperty( "Arguments" )]
        [ConfigurationDictionary( "Argument", "Name", "Value" )]
        public Dictionary<string, string> Arguments
        {
            get { return mk_Arguments; }
            set { mk_Arguments = value; }
        }

        [ConfigurationProperty( "SubActions" )]
        [ConfigurationList( "Action" )]
        public List<k_ActionConfiguration> SubActions
        {
            get { return mk_SubActions; }
            set { mk_SubActions = value; }
        }
    }
}
