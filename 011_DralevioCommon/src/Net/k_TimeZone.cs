namespace Dralevio.Common.Net
{
	/// <summary>
	/// Time zone of a machine as the registration calls of IClient take it; no member of it is
	/// read or written by the code.
	/// </summary>
	public class k_TimeZone
	{
	}
}
