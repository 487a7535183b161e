/*
 * Environment description adding product, configuration and license directories and main and local
 * config file paths. Each path defaults lazily from the one before it: the product directory from
 * the app directory, the config directory under it, and the files and licenses under the config
 * directory. A getter stores its default the first time it finds a null field, then returns the
 * value passed through ExpandPath. TryGetUserVariable exposes the same paths under several alias
 * names. Directory setters strip a trailing separator; file path setters keep the value as given.
 */
using System.IO;
using Dralevio.Common;
using Dralevio.Longinus.Client;
using System;

namespace SiteKiosk.Remote.Client
{
    /// <summary>
    /// Describes the product's environment directories and configuration files.
    /// </summary>
    public class ProductEnvironmentDescription : k_EnvironmentDescription, IProductEnvironmentDescription
    {
        /// <summary>
        /// Raw values before expansion; null means neither set nor yet defaulted.
        /// </summary>
        private string ms_ProductDirectory;
        private string ms_ProductConfigurationDirectory;
        private string ms_ProductMainConfigurationFilePath;
        private string ms_ProductLocalConfigFilePath;
        private string ms_ProductLicenseDirectory;

        public ProductEnvironmentDescription(IOperatingSystem operatingSystem)
            : base(operatingSystem)
        {
        }

        /// <summary>
        /// Delegates with null company name, product name and version.
        /// </summary>
        public ProductEnvironmentDescription(IOperatingSystem operatingSystem, string as_ProductDirectory, string as_ProductConfigurationDirectory, string as_ProductMainConfigurationFilePath, string as_ProductLocalConfigFilePath, string as_ProductLicenseDirectory, string as_AppDirectory) : this(operatingSystem, null, null, null, as_ProductDirectory, as_ProductConfigurationDirectory, as_ProductMainConfigurationFilePath, as_ProductLocalConfigFilePath, as_ProductLicenseDirectory, as_AppDirectory)
        {
        }

        public ProductEnvironmentDescription(IOperatingSystem operatingSystem, string as_CompanyName, string as_ProductName, Version ak_ProductVersion, string as_ProductDirectory, string as_ProductConfigurationDirectory, string as_ProductMainConfigurationFilePath, string as_ProductLocalConfigFilePath, string as_ProductLicenseDirectory, string as_AppDirectory)
            : base(operatingSystem, as_CompanyName, as_ProductName, ak_ProductVersion, as_AppDirectory)
        {
            // Each argument only overrides when non-null, so a null argument leaves its field null
            // for the getter's lazy default.
            if (as_ProductDirectory != null)
                ProductDirectory = as_ProductDirectory;

            if (as_ProductConfigurationDirectory != null)
                ProductConfigDirectory = as_ProductConfigurationDirectory;

            if (as_ProductLicenseDirectory != null)
                ProductLicenseDirectory = as_ProductLicenseDirectory;

            if (as_ProductMainConfigurationFilePath != null)
                ProductMainConfigFilePath = as_ProductMainConfigurationFilePath;
            // With no config directory given but a main config file given, the config directory
            // becomes that file's folder. For example, C:\P\Cfg\App.config gives C:\P\Cfg. The
            // field is written directly, bypassing the setter's trimming.
            if (as_ProductConfigurationDirectory == null && ms_ProductMainConfigurationFilePath != null)
                ms_ProductConfigurationDirectory = Path.GetDirectoryName(ms_ProductMainConfigurationFilePath);

            if (as_ProductLocalConfigFilePath != null)
                ProductLocalConfigFilePath = as_ProductLocalConfigFilePath;
            // Runs after the main-file rule, so when both files are given the local file's folder
            // wins.
            if (as_ProductConfigurationDirectory == null && ms_ProductLocalConfigFilePath != null)
                ms_ProductConfigurationDirectory = Path.GetDirectoryName(ms_ProductLocalConfigFilePath);
        }

        /// <summary>
        /// Names are matched as exact, case-sensitive strings. Each listed alias returns true with
        /// the expanded path, and any other name falls through to the base lookup.
        /// </summary>
        public override bool TryGetUserVariable(string as_Name, out string as_Value)
        {
            switch (as_Name)
            {
                case "ProductDir":
                case "ProductDirectory":
                    as_Value = ProductDirectory;
                    return true;
                case "ProductConfigDir":
                case "ProductConfig":
                case "ProductConfigDirectory":
                case "ProductConfigurationDirectory":
                    as_Value = ProductConfigDirectory;
                    return true;
                case "ProductConfigFilePath":
                case "ProductConfigurationFilePath":
                case "ProductMainConfigurationFilePath":
                case "ProductMainConfigFilePath":
                    as_Value = ProductMainConfigFilePath;
                    return true;
                case "ProductLocalConfigFilePath":
                case "ProductLocalConfigurationFilePath":
                    as_Value = ProductLocalConfigFilePath;
                    return true;
                case "ProductLic":
                case "ProductLicDir":
                case "ProductLicenseDir":
                case "ProductLicenseDirectory":
                    as_Value = ProductLicenseDirectory;
                    return true;
            }
            return base.TryGetUserVariable(as_Name, out as_Value);
        }

        public string ProductDirectory
        {
            get
            {
                // The default is copied into the field, so a later AppDirectory change no longer
                // affects it.
                if (ms_ProductDirectory == null)
                    ms_ProductDirectory = AppDirectory; // Default to AppDir
                return ExpandPath(ms_ProductDirectory);
            }
            // A trailing separator is removed, e.g. C:\Prod\ becomes C:\Prod.
            set { ms_ProductDirectory = value.RemoveEnd(Path.DirectorySeparatorChar); }
        }

        public string ProductConfigDirectory
        {
            get
            {
                if (ms_ProductConfigurationDirectory == null)
                    ms_ProductConfigurationDirectory = ProductDirectory + "\\Config"; // Default to $(ProductDir)\Config
                return ExpandPath(ms_ProductConfigurationDirectory);
            }
            set { ms_ProductConfigurationDirectory = value.RemoveEnd(Path.DirectorySeparatorChar); }
        }

        public string ProductMainConfigFilePath
        {
            get
            {
                if (ms_ProductMainConfigurationFilePath == null)
                    ms_ProductMainConfigurationFilePath = ProductConfigDirectory + "\\$(ProductName).config";
                return ExpandPath(ms_ProductMainConfigurationFilePath);
            }
            // File paths are stored without trailing-separator trimming.
            set { ms_ProductMainConfigurationFilePath = value; }
        }

        public string ProductLocalConfigFilePath
        {
            get
            {
                if (ms_ProductLocalConfigFilePath == null)
                    ms_ProductLocalConfigFilePath = ProductConfigDirectory + "\\$(ProductName).Local.config"; // Default to $(ProductConfigDir)\$(ProductName).Local.config
                return ExpandPath(ms_ProductLocalConfigFilePath);
            }
            set { ms_ProductLocalConfigFilePath = value; }
        }

        public string ProductLicenseDirectory
        {
            get
            {
                // Derived from the config directory, not the product directory.
                if (ms_ProductLicenseDirectory == null)
                    ms_ProductLicenseDirectory = ProductConfigDirectory + "\\Licenses";
                return ExpandPath(ms_ProductLicenseDirectory);
            }
            set { ms_ProductLicenseDirectory = value.RemoveEnd(Path.DirectorySeparatorChar); }
        }
    }
}
