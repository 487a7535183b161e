/*
 * Holds the host part of the configuration: the listening address, the port and one web
 * application element, registered like the other elements through a static property collection.
 * Url and GetAppUrl join these into the http address that a listener prefix is built from,
 * normalising the application's virtual directory on the way.
 */
using System.Configuration;
using System.Globalization;

namespace Dralevio.WebExpress.Core.Configuration
{
    public class k_WebHostElement : ConfigurationElement
    {
        public const string AddressName = "address";
        public const string PortName = "port";
        public const string WebAppName = "webApp";

        public const string DefaultAddress = "*";
        public const int DefaultPort = 80;

        public static readonly ConfigurationProperty AddressProp = new ConfigurationProperty
        (
            AddressName,
            typeof(string),
            DefaultAddress,
            ConfigurationPropertyOptions.IsRequired
        );

        public static readonly ConfigurationProperty PortProp = new ConfigurationProperty
        (
            PortName,
            typeof(int),
            DefaultPort,
            ConfigurationPropertyOptions.IsRequired
        );

        public static readonly ConfigurationProperty WebAppProp = new ConfigurationProperty
        (
            WebAppName,
            typeof(k_WebAppElement),
            null
        );

        private static readonly ConfigurationPropertyCollection mk_Properties;

        static k_WebHostElement()
        {
            mk_Properties = new ConfigurationPropertyCollection();
            mk_Properties.Add(AddressProp);
            mk_Properties.Add(PortProp);
            mk_Properties.Add(WebAppProp);
        }

        public k_WebHostElement()
        {
        }

        /// <summary>
        /// Sets the address and port only; WebApp stays unset.
        /// </summary>
        public k_WebHostElement(string as_Address, int ai_Port)
        {
            Address = as_Address;
            Port = ai_Port;
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return mk_Properties;
            }
        }
        
        /// <summary>
        /// Gets or sets the host address.
        /// </summary>
        [ConfigurationProperty(AddressName, IsRequired = true, DefaultValue= DefaultAddress)]
        public string Address
        {
            get { return (string)(base[AddressProp]); }
            set { base[AddressProp] = value; }
        }

        /// <summary>
        /// Gets or sets the host port.
        /// </summary>
        [ConfigurationProperty(PortName, IsRequired = true, DefaultValue = DefaultPort)]
        // NOTE: Valid ports are from 1 to 65536
        [IntegerValidator(ExcludeRange = false, MinValue = 1, MaxValue = 65536)]
        public int Port
        {
            get { return (int)(base[PortProp]); }
            set { base[PortProp] = value; }
        }

        /// <summary>
        /// Gets or sets the web application.
        /// </summary>
        [ConfigurationProperty(WebAppName)]
        public k_WebAppElement WebApp
        {
            get { return (k_WebAppElement)(base[WebAppProp]); }
            set { base[WebAppProp] = value; }
        }

        public string Url
        {
            get { return @"http://" + Address + ':' + Port.ToString(NumberFormatInfo.InvariantInfo); }
        }

        public string GetAppUrl(k_WebAppElement ak_WebApp)
        {
            string k_VirtDir = ak_WebApp.VirtDir;
            if (k_VirtDir.Length == 0 || k_VirtDir[k_VirtDir.Length - 1] != '/')
                k_VirtDir += '/';
            if (k_VirtDir[0] != '/')
                k_VirtDir = "/" + k_VirtDir;
            return Url + k_VirtDir;
        }

        /// <summary>
        /// Applies the same normalisation to the configured WebApp element.
        /// </summary>
        public string AppUrl { get { return GetAppUrl(WebApp); } }
    }
}
