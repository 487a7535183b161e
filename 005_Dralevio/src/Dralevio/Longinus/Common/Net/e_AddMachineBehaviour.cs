namespace Dralevio.Longinus.Common.Net
{
	/// <summary>
	/// What the server does when a machine registers under a name that exists already. No member
	/// is named by the code; registration passes the default.
	/// </summary>
	public enum e_AddMachineBehaviour
	{
	}
}
