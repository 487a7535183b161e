/*
 * Configuration element whose only content is the client connection settings, read from the
 * "Server" property into a ClientConfiguration.
 */
#region using directives
using Dralevio.Configuration;
#endregion

#pragma warning disable 1591 // Missing XML comment

namespace Dralevio.Longinus.Client.Net
{
    [ConfigurationElement]
    public class ClientComponentArguments
    {
        #region private properties
        private ClientConfiguration m_ClientConfiguration;
        #endregion

        #region public properties

        [ConfigurationProperty("Server")]
        public ClientConfiguration ClientConfiguration
        {
            get
            {
                return m_ClientConfiguration;
            }
            set
            {
                m_ClientConfiguration = value;
            }
        }

        #endregion

    }
}
