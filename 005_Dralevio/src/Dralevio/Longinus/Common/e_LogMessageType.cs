namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// Type of a message in the client's log; written as a short number.
	/// </summary>
	public enum e_LogMessageType
	{
		None = 0,
		Exception = 1,
		DependencyFailure = 2,
		NetError = 3,
		OperationSystemCS = 4,
		MachineStartup = 5,
		MachineTurnOn = 6,
		LogStart = 7,
		LogStop = 8,
		LogStateChange = 9,
		TaskCompleted = 10,
		TaskStopped = 11,
		ReplicationStarted = 12,
		TissueUsageIdle = 13,
		TissueUsageEnded = 14,
		TissueUsageNavigated = 15,
		RecoveryAutoRecoveryPerformanceIssues = 16,
		RecoveryAutoRecoveryTorrentMissing = 17,
		RecoveryAutoRecoveryFeaturesInhibited = 18
	}
}
