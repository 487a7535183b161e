using System;
using System.Xml.Serialization;
using Dralevio.Configuration;

namespace SiteKiosk.Remote.Client
{
	[XmlRoot("ProductInfo", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006"), ConfigurationElement] public class ProductInfoSettings
	{
		/// <summary>
		/// Gets/sets the product name.
		/// </summary>
		[XmlElement, ConfigurationProperty] public string Name { get; set; }

		/// <summary>
		/// Gets/sets the product version string.
		/// </summary>
		[XmlElement("Version"), ConfigurationProperty("Version")] public string VersionString { get; set; }

		/// <summary>
		/// Gets/sets the product's company name.
		/// </summary>
		[XmlElement, ConfigurationProperty] public string CompanyName { get; set; }

		/// <summary>
		/// Gets the product version.
		/// </summary>
		[XmlIgnore] public Version Version => VersionString == null ? null : new Version(VersionString);
	}
}
