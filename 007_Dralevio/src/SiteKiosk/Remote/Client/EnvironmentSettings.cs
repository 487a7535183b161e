using System.Xml.Serialization;
using Dralevio.Configuration;

namespace SiteKiosk.Remote.Client
{
    [XmlRoot("Environment", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006"), ConfigurationElement]
    public class EnvironmentSettings
    {
        /// <summary>
        /// <code>$(AppDir)</code>
        /// </summary>
        private const string DefaultProductDirectory = "$(AppDir)";
        /// <summary>
        /// <code>$(ProductDir)\Config</code>
        /// </summary>
        private const string DefaultProductConfigurationDirectory = "$(ProductDir)" + "\\" + "Config";
        /// <summary>
        /// <code>$(ProductConfigDir)\$(ProductName).config</code>
        /// </summary>
        private const string DefaultProductMainConfigurationFilePath = "$(ProductConfigDir)" + "\\" + "$(ProductName).config";
        /// <summary>
        /// <code>$(ProductConfigDir)\$(ProductName).Local.config</code>
        /// </summary>
        private const string DefaultProductLocalConfigFilePath = "$(ProductConfigDir)" + "\\" + "$(ProductName).Local.config";
        /// <summary>
        /// <code>$(ProductConfigDir)\Licenses</code>
        /// </summary>
        private const string DefaultProductLicenseDirectory = "$(ProductConfigDir)" + "\\" + "Licenses";

        private string ms_ProductDirectory;
        private string ms_ProductConfigurationDirectory;
        private string ms_ProductMainConfigurationFilePath;
        private string ms_ProductLocalConfigFilePath;
        private string ms_ProductLicenseDirectory;

        /// <summary>
        /// Gets/sets the product's "home" directory.<br></br>
        /// Default is <see cref="DefaultProductDirectory"/>.
        /// </summary>
        [XmlElement, ConfigurationProperty]
        public string ProductDirectory
        {
            get { return ms_ProductDirectory != null ? ms_ProductDirectory : DefaultProductDirectory; }
            set { ms_ProductDirectory = value; }
        }
        /// <summary>
        /// Gets if <see cref="ProductDirectory"/> has been defined. 
        /// </summary>
        [XmlIgnore]
        public bool IsProductDirectoryDefined { get { return ms_ProductDirectory != null; } }

        /// <summary>
        /// Gets/sets the product's main configuration directory.<br></br>
        /// Default is <see cref="DefaultProductConfigurationDirectory"/>.
        /// </summary>
        [XmlElement, ConfigurationProperty]
        public string ProductConfigDirectory
        {
            get { return ms_ProductConfigurationDirectory != null ? ms_ProductConfigurationDirectory : DefaultProductConfigurationDirectory; }
            set { ms_ProductConfigurationDirectory = value; }
        }
        /// <summary>
        /// Gets if <see cref="ProductConfigDirectory"/> has been defined. 
        /// </summary>
        [XmlIgnore]
        public bool IsProductConfigurationDirectoryDefined { get { return ms_ProductConfigurationDirectory != null; } }

        /// <summary>
        /// Gets/sets the product's main configuration file (e.g. Product.exe.config).<br></br>
        /// Default is <see cref="DefaultProductMainConfigurationFilePath"/>.
        /// </summary>
        [XmlElement, ConfigurationProperty]
        public string ProductMainConfigFilePath
        {
            get { return ms_ProductMainConfigurationFilePath != null ? ms_ProductMainConfigurationFilePath : DefaultProductMainConfigurationFilePath; }
            set { ms_ProductMainConfigurationFilePath = value; }
        }
        /// <summary>
        /// Gets if <see cref="ProductMainConfigFilePath"/> has been defined. 
        /// </summary>
        [XmlIgnore]
        public bool IsProductMainConfigurationFilePathDefined { get { return ms_ProductMainConfigurationFilePath != null; } }

        /// <summary>
        /// Gets/sets the product's local configuration file (e.g. Product.Local.exe.config).<br></br>
        /// Default is <see cref="DefaultProductLocalConfigFilePath"/>.
        /// </summary>
        [XmlElement, ConfigurationProperty]
        public string ProductLocalConfigFilePath
        {
            get { return ms_ProductLocalConfigFilePath != null ? ms_ProductLocalConfigFilePath : DefaultProductLocalConfigFilePath; }
            set { ms_ProductLocalConfigFilePath = value; }
        }
        /// <summary>
        /// Gets if <see cref="ProductLocalConfigFilePath"/> has been defined. 
        /// </summary>
        [XmlIgnore]
        public bool IsProductLocalConfigFilePathDefined { get { return ms_ProductLocalConfigFilePath != null; } }

        /// <summary>
        /// Gets/sets the product's license directory.<br></br>
        /// Default is <see cref="DefaultProductLicenseDirectory"/>.
        /// </summary>
        [XmlElement, ConfigurationProperty]
        public string ProductLicenseDirectory
        {
            get { return ms_ProductLicenseDirectory != null ? ms_ProductLicenseDirectory : DefaultProductLicenseDirectory; }
            set { ms_ProductLicenseDirectory = value; }
        }
        /// <summary>
        /// Gets if <see cref="ProductLicenseDirectory"/> has been defined. 
        /// </summary>
        [XmlIgnore]
        public bool IsProductLicenseDirectoryDefined { get { return ms_ProductLicenseDirectory != null; } }
    }
}
