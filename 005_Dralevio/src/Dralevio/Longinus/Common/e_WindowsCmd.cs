namespace Dralevio.Longinus.Common
{
	/// <summary>What the Windows job asks of the operating system.</summary>
	public enum e_WindowsCmd
	{
		Logoff,
		Restart,
		Shutdown
	}
}
