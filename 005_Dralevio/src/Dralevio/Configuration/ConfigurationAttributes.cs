using System;

namespace Dralevio.Configuration
{
	/// <summary>Marks a class that is read from and written to a configuration file by its properties.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ConfigurationElementAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property of a configuration element; it is kept in a child element of that name
	/// (the property's name if none is given).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConfigurationPropertyAttribute : Attribute
	{
		public ConfigurationPropertyAttribute()
		{
		}

		public ConfigurationPropertyAttribute(string as_Name)
		{
			Name = as_Name;
		}

		public string Name { get; }
		public bool IsRequired { get; set; }
		public object DefaultValue { get; set; }
	}

	/// <summary>Marks a list property: each item is a child element of the given name.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConfigurationListAttribute : Attribute
	{
		public ConfigurationListAttribute(string as_ItemName)
		{
			ItemName = as_ItemName;
		}

		public string ItemName { get; }
	}

	/// <summary>
	/// Marks a dictionary property: each entry is a child element of the given name with its key
	/// and value in the two named attributes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConfigurationDictionaryAttribute : Attribute
	{
		public ConfigurationDictionaryAttribute(string as_ItemName, string as_KeyName, string as_ValueName)
		{
			ItemName = as_ItemName;
			KeyName = as_KeyName;
			ValueName = as_ValueName;
		}

		public string ItemName { get; }
		public string KeyName { get; }
		public string ValueName { get; }
	}

	/// <summary>Names of the events the configuration raises through the event broker.</summary>
	public static class EventStrings
	{
		/// <summary>An element was set; the event data is EventArgs&lt;configuration name, path, value&gt;.</summary>
		public const string PathChange = "Dralevio.Configuration.PathChange";
	}
}
