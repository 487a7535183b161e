namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// State of a client job. The job classes use two naming schemes; names that stand for the
	/// same state share one value.
	/// </summary>
	public enum e_JobExecutionState
	{
		StartPending = 0,
		Running = 1,
		JES_Running = Running,
		RunStarted = Running,
		Paused = 2,
		Completed = 3,
		Finished = Completed,
		Ended = Completed,
		Succeeded = Completed,
		RunSucceeded = Completed,
		Aborted = 4,
		JES_Killed = Aborted,
		Canceled = 5,
		Error = 6
	}
}
