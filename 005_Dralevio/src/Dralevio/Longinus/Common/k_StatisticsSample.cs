using System;

namespace Dralevio.Longinus.Common
{
	/// <summary>The type of the values of a statistics stream; stored by name.</summary>
	public enum e_StatisticsValueType
	{
		Boolean,
		Int32,
		Int64,
		Float,
		Double
	}

	/// <summary>A value of a statistics stream at a time (UTC).</summary>
	public interface IStatisticsSample<T>
	{
		DateTime UtcTimeStamp { get; }
		T Value { get; }
	}

	public class k_StatisticsSample<T> : IStatisticsSample<T>
	{
		public k_StatisticsSample(DateTime ar_UtcTimeStamp, T ak_Value)
		{
			UtcTimeStamp = ar_UtcTimeStamp;
			Value = ak_Value;
		}

		public DateTime UtcTimeStamp { get; }
		public T Value { get; }
	}
}
