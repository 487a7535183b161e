/*
 * Describes one web application entry in the configuration: its virtual directory, its physical
 * folder and an optional default url, each kept as a string attribute. The three
 * ConfigurationProperty objects are registered once in a static collection that the Properties
 * override hands to the base class. The typed accessors read and write through the base indexer
 * using those same objects. PhysicalDir turns the stored folder into an absolute path by expanding
 * environment and special-folder tokens.
 */
using Dralevio.WebExpress.Core.Utils;
using System;
using System.Configuration;
using System.IO;

namespace Dralevio.WebExpress.Core.Configuration
{
    public class k_WebAppElement : ConfigurationElement
    {
        public const string VirtDirName = "virtdir";
        public const string DirName = "dir";
        public const string DefUrlName = "defurl";

        public static readonly ConfigurationProperty VirtDirProp = new ConfigurationProperty
        (
            VirtDirName,
            typeof(string),
            "/"
        );

        public static readonly ConfigurationProperty DirProp = new ConfigurationProperty
        (
            DirName,
            typeof(string),
            String.Empty,
            ConfigurationPropertyOptions.IsRequired
        );

        public static readonly ConfigurationProperty DefUrlProp = new ConfigurationProperty
        (
            DefUrlName,
            typeof(string),
            String.Empty
        );

        /// <summary>
        /// Shared by all instances and filled by the static constructor; the base element looks up
        /// the attributes it reads and writes in this collection.
        /// </summary>
        private static readonly ConfigurationPropertyCollection mk_Properties;

        static k_WebAppElement()
        {
            mk_Properties = new ConfigurationPropertyCollection();
            mk_Properties.Add(VirtDirProp);
            mk_Properties.Add(DirProp);
            mk_Properties.Add(DefUrlProp);
        }

        public k_WebAppElement()
        {
        }

        /// <summary>
        /// Sets the virtual and physical directories only; DefUrl keeps its empty default.
        /// </summary>
        public k_WebAppElement(string as_RelVirtualDir, string as_PhysicalDir)
        {
            VirtDir = as_RelVirtualDir;
            Dir = as_PhysicalDir;
        }
        

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return mk_Properties;
            }
        }
        
        /// <summary>
        /// Gets or sets the source address of requests which are mapped to this web application.
        /// </summary>
        [ConfigurationProperty(VirtDirName, DefaultValue = "/")]
        public string VirtDir
        {
            get { return (string)(base[VirtDirProp]); }
            set { base[VirtDirProp] = value; }
        }

        /// <summary>
        /// Gets or sets the physical path to a Web application associated with a virtual directory in a Web site.
        /// </summary>
        [ConfigurationProperty(DirName, IsRequired = true)]
        public string Dir
        {
            get { return (string)(base[DirProp]); }
            set { base[DirProp] = value; }
        }

        /// <summary>
        /// Gets or sets the default url of the web application in the Web site.
        /// </summary>
        [ConfigurationProperty(DefUrlName, DefaultValue = "")]
        public string DefUrl
        {
            get { return (string)(base[DefUrlProp]); }
            set { base[DefUrlProp] = value; }
        }

        /// <summary>
        /// Resolves Dir in three steps. First, %VAR% names are expanded. Next, the first $(Name)
        /// token is replaced by the path of the Environment.SpecialFolder member of that name.
        /// Finally, the result is made absolute against the process's current directory. For
        /// example, "$(ApplicationData)\site" becomes the user's application-data folder followed
        /// by "\site". A name that is not a SpecialFolder member makes Enum.Parse throw, and a "$("
        /// with no closing ")" is left as it stands.
        /// </summary>
        public string PhysicalDir
        {
            get
            {
                string k_Dir = Dir;

                if (k_Dir.IndexOf('%') != -1)
                    k_Dir = Environment.ExpandEnvironmentVariables(k_Dir);

                int k_Pos = k_Dir.IndexOf(@"$(");
                if (k_Pos != -1)
                {
                    int k_End = k_Dir.IndexOf(')', k_Pos + 1);
                    if (k_End != -1)
                    {
                        var k_Value = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder),
                                                                    k_Dir.Substring(k_Pos + 2, k_End - k_Pos - 2));
                        k_Dir = k_Dir.Substring(0, k_Pos) + Environment.GetFolderPath(k_Value) + k_Dir.Substring(k_End + 1);
                    }
                }

                return Path.GetFullPath(k_Dir);
            }
        }
    }
}
