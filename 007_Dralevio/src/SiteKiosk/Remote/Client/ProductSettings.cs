/*
 * Configuration root named Arguments, grouping the product info and environment settings elements.
 */
using System.Xml.Serialization;
using Dralevio.Configuration;

namespace SiteKiosk.Remote.Client
{
	[XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006"), ConfigurationElement] public class ProductSettings
	{
		[XmlElement, ConfigurationProperty] public ProductInfoSettings ProductInfo { get; set; }
		[XmlElement, ConfigurationProperty] public EnvironmentSettings Environment { get; set; }
	}
}
