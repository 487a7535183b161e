/*
 * Defines the configuration section named "webExpress", whose single optional child element
 * carries the host settings, and gives static ways to read it from an opened configuration file or
 * from the application's own configuration.
 */
using System.Configuration;

namespace Dralevio.WebExpress.Core.Configuration
{
    public class k_WebExpressSection : ConfigurationSection
    {
        public const string DefaultName = "webExpress";

        public const string WebHostName = "webHost";

        public static readonly ConfigurationProperty WebHostProp = new ConfigurationProperty
        (
            WebHostName,
            typeof(k_WebHostElement),
            null,
            ConfigurationPropertyOptions.None
        );

        private static readonly ConfigurationPropertyCollection mk_Properties;

        static k_WebExpressSection()
        {
            mk_Properties = new ConfigurationPropertyCollection();
            mk_Properties.Add(WebHostProp);
        }

        public static k_WebExpressSection GetByConfig(System.Configuration.Configuration ak_Configuration)
        {
            // Returns null when the section is absent or is not of this type.
            return ak_Configuration.GetSection(DefaultName) as k_WebExpressSection;
        }

        public static k_WebExpressSection Default { get { return ConfigurationManager.GetSection(DefaultName) as k_WebExpressSection; } }

        /// <summary>
        /// ConfigurationManager caches sections, so Default keeps returning the earlier values
        /// until this call makes it reread the file.
        /// </summary>
        public static void RefreshDefault()
        {
            ConfigurationManager.RefreshSection(DefaultName);
        }

        /// <summary>
        /// Gets the host settings for web applications.
        /// </summary>
        [ConfigurationProperty(WebHostName, IsRequired = false)]
        public k_WebHostElement WebHost { get { return (k_WebHostElement)base[WebHostProp]; } }
    }
}
