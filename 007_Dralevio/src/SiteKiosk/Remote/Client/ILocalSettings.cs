namespace SiteKiosk.Remote.Client
{
	/// <summary>Settings of this machine kept outside the configuration files, by key path and value name.</summary>
	public interface ILocalSettings
	{
		byte[] ReadBinary(string as_KeyPath, string as_ValueName);
		void WriteBinary(string as_KeyPath, string as_ValueName, byte[] ak_Value);
		string ReadString(string as_KeyPath, string as_ValueName);
	}
}
