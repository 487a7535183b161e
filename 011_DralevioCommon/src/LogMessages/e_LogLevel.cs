namespace Dralevio.Common.LogMessages
{
	/// <summary>
	/// Level of a log message. The values are those of the log filter's levels
	/// (LogMessageCondition.LogLevel), which compares them as numbers; Info and Information are
	/// one level.
	/// </summary>
	public enum e_LogLevel
	{
		Info = 20,
		Information = Info,
		Warning = 30,
		Error = 40
	}
}
