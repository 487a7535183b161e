namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// Result of a client job; 0, the value a job starts with, means no error. The job classes use
	/// several naming schemes; names that stand for the same result share one value.
	/// </summary>
	public enum e_JobResult
	{
		ArgumentMissing = 1,
		ParameterMissing = ArgumentMissing,
		InvalidArgument = 2,
		InvalidArguments = InvalidArgument,
		InvalidArgumentValue = 3,
		InvalidValue = InvalidArgumentValue,
		JR_IllegalJobDefinition = 4,
		InvalidPath = 5,
		PathNotAbsolute = 6,
		SrcPathIsUrl = 7,
		NotFound = 8,
		NoSuchDirOrFile = NotFound,
		Error_SvcLogic_JobNotFound = 9,
		AccessFailure = 10,
		PermanentAccessDeniedError = 11,
		ConfigurationError = 12,
		ErrorClientPreCondition = 13,
		ErrorClientRequest = 14,
		ErrorCodeCarried = 15,
		ErrorInternal = 16,
		JR_UnexpectedError = 17,
		RuntimeError = 18,
		Failed = 19,
		Failure = Failed,
		TaskFailed = Failed,
		GeneralError = 20,
		Critical = 21,
		PermanentError = 22,
		PermanentIoError = 23,
		io_Error = 24,
		PermanentTimeoutError = 25,
		TimeoutOccured = 26,
		TemporaryError = 27,
		TargetMachineBusy = 28,
		JR_Rejected = 29,
		JR_ControlPluginCommunicationFailed = 30
	}
}
