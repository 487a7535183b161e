using System;

namespace Dralevio.Longinus.Client
{
	public partial class LogMessageCondition
	{
		/// <summary>The fields a condition compares; the others match any message.</summary>
		[Flags]
		private enum ConditionFlags : byte
		{
			Level = 1,
			Type = 2,
			Facility = 4,
			Text = 8
		}
	}
}
