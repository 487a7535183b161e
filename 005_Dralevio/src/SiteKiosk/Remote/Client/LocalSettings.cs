using Microsoft.Win32;

namespace SiteKiosk.Remote.Client
{
	/// <summary>
	/// The local settings in the registry; a key path starts with its hive, e.g.
	/// HKEY_LOCAL_MACHINE\SOFTWARE\…. A value that is missing reads as null.
	/// </summary>
	public sealed class k_LocalSettings : ILocalSettings
	{
		public byte[] ReadBinary(string as_KeyPath, string as_ValueName) => Registry.GetValue(as_KeyPath, as_ValueName, null) as byte[];

		public void WriteBinary(string as_KeyPath, string as_ValueName, byte[] ak_Value) => Registry.SetValue(as_KeyPath, as_ValueName, ak_Value, RegistryValueKind.Binary);

		public string ReadString(string as_KeyPath, string as_ValueName) => Registry.GetValue(as_KeyPath, as_ValueName, null) as string;
	}
}
