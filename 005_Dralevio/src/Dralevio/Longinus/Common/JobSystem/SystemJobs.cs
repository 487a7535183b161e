namespace Dralevio.Longinus.Common.JobSystem
{
	/// <summary>The jobs of the system that the client hands to the kiosk through the job pool.</summary>
	public enum SystemJobs
	{
		EnforceSiteKioskSettings
	}
}
