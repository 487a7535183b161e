namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
	#region  e_RuleState enum

	/// <summary>
	///   Enumeration for the states a rule may currently have
	/// </summary>

	public enum e_RuleState
	{
		/// <summary>
		/// The state is unknown because this rule isn't taken into account.
		/// </summary>
		Unknown,

		/// <summary>
		///   The rule passes the test
		/// </summary>

		Ok,

		/// <summary>
		///   The rule does not pass the test
		/// </summary>

		Error
	}

	#endregion  e_RuleState enum
}
