namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// Holds additional information about an application with a set UniqueName.
	/// </summary>
	public interface IApplicationInfo
	{
        string Executable { get; set; }
        string UniqueName { get; set; }
		bool ScrSvrForUsage { get; set; }
		e_ApplicationState State { get; set; }
	}
}
