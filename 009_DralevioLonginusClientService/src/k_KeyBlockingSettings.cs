/*
 * Configuration element holding the key-blocking switches and the list of blocked key
 * combinations, each read as a Key entry under Keys.
 */
using System.Collections.Generic;

using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Service
{
  [ConfigurationElement]
  public class k_KeyBlockingSettings
  {
    [ConfigurationProperty]
    public bool Enabled { get; set; }

    [ConfigurationProperty]
    public bool BlockDuringStartup { get; set; }

    [ConfigurationProperty("Keys")]
    [ConfigurationList("Key")]
    public List<k_KeyCombinationDefinition> Keys { get; set; }
  }
}
