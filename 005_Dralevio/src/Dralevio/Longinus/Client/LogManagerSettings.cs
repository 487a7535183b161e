/*
 * Configuration element holding a list of LogMessageCondition entries, read from "Message" items
 * under the "DisabledMessages" property.
 */
using System.Collections.Generic;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client
{
    [ConfigurationElement]
    public class LogManagerSettings
    {
        List<LogMessageCondition> m_DisabledMessages;

        [ConfigurationProperty("DisabledMessages")]
        [ConfigurationList("Message")]
        public List<LogMessageCondition> DisabledMessages
        {
            get { return m_DisabledMessages; }
            set { m_DisabledMessages = value; }
        }
    }
}
