using System.Collections.Generic;
using System.Linq;

namespace SiteKiosk.Remote.Client.Instrumentation
{
	/// <summary>One instance a WMI query gave: its class name and its properties; equal to another with the same.</summary>
	public class WmiInstanceData
	{
		public string Name { get; set; }
		public List<WmiPropertyData> Properties { get; } = new List<WmiPropertyData>();

		public override bool Equals(object obj) => obj is WmiInstanceData lk_Other && lk_Other.Name == Name && lk_Other.Properties.SequenceEqual(Properties);

		public override int GetHashCode() => Name?.GetHashCode() ?? 0;
	}

	/// <summary>A property of a WMI instance: its name, CIM type (with 0x2000 for arrays) and values as text.</summary>
	public class WmiPropertyData
	{
		public string Name { get; set; }
		public int Type { get; set; }
		public List<string> Value { get; } = new List<string>();

		public override bool Equals(object obj) => obj is WmiPropertyData lk_Other && lk_Other.Name == Name && lk_Other.Type == Type && lk_Other.Value.SequenceEqual(Value);

		public override int GetHashCode() => Name?.GetHashCode() ?? 0;
	}
}
