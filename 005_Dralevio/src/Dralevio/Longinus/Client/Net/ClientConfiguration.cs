/*
 * Configuration element holding how the client reaches its server: name and port, certificate
 * validation, a registration GUID and token, a redirect to a web-services host and port, and the
 * connection type. All values except ConnectionType start at their type defaults or null.
 */
#region using directives

using System;
using System.ComponentModel;
using Dralevio.Configuration;

#endregion

namespace Dralevio.Longinus.Client.Net
{
    [ConfigurationElement]
    public class ClientConfiguration
    {

        #region Constructor

        /// <summary>
        /// ConnectionType starts as "unencrypted_rpc". WebservicesPort has no initializer, so a
        /// freshly constructed instance holds 0; the -1 comes only from the attribute's
        /// DefaultValue.
        /// </summary>
        public ClientConfiguration()
        {
            ConnectionType = "unencrypted_rpc";
        }

        #endregion

        #region general configuration

        /// <summary/>
        [ConfigurationProperty("Name")]
        public string Name { get; set; }

        /// <summary/>
        [ConfigurationProperty("Port")]
        public int Port { get; set; } = 0;

        /// <summary/>
        [ConfigurationProperty("ValidateServerCertificate", DefaultValue = false)]
        public bool ValidateServerCertificate { get; set; } = false;

        #endregion

        #region registration
        /// <summary/>
        [ConfigurationProperty("Guid")]
        [TypeConverter(typeof(GuidConverter))]
        public Guid? Guid { get; set; } = null;

        /// <summary/>
        [ConfigurationProperty("RegistrationToken")]
        public byte[] RegistrationToken { get; set; } = null;
        #endregion

        #region redirection
        /// <summary/>
        [ConfigurationProperty("WebservicesPort", DefaultValue = -1)]
        public int WebservicesPort { get; set; }

        /// <summary/>
        [ConfigurationProperty("WebservicesHost")]
        public string WebservicesHost { get; set; } = null;
        #endregion

        #region connection type

        /// <summary/>
        [ConfigurationProperty("ConnectionType")]
        public string ConnectionType { get; set; }

        #endregion
    }

}
