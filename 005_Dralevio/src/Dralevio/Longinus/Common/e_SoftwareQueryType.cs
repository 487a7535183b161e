namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// What a component query looks at: PluginAndAgent the client's own product and parts,
	/// DesktopManagement the software installed on the machine.
	/// </summary>
	public enum e_SoftwareQueryType
	{
		PluginAndAgent,
		DesktopManagement
	}
}
