namespace Dralevio.Common.Net
{
	/// <summary>
	/// Postal address of a machine as the registration calls of IClient take it; no member of it
	/// is read by the code.
	/// </summary>
	public interface IGeoAddress
	{
	}
}
