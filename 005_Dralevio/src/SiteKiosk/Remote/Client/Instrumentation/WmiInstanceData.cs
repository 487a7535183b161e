using System.Collections.Generic;

namespace SiteKiosk.Remote.Client.Instrumentation
{
	/// <summary>One instance a WMI query gave: its class name and its properties.</summary>
	public class WmiInstanceData
	{
		public string Name { get; set; }
		public List<WmiPropertyData> Properties { get; } = new List<WmiPropertyData>();
	}

	/// <summary>A property of a WMI instance: its name, CIM type (with 0x2000 for arrays) and values as text.</summary>
	public class WmiPropertyData
	{
		public string Name { get; set; }
		public int Type { get; set; }
		public List<string> Value { get; } = new List<string>();
	}
}
