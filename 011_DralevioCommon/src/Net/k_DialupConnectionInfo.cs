namespace Dralevio.Common.Net
{
	/// <summary>
	/// Dial-up connection settings handed through the registration contracts; no member of it is
	/// read or written by the code.
	/// </summary>
	public class k_DialupConnectionInfo
	{
	}
}
