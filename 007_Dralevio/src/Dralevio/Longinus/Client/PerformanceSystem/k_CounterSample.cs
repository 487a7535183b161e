using System;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
    public class k_CounterSample : ICounterSample
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="timeStamp"></param>
		/// <param name="value"></param>
		public k_CounterSample(DateTime timeStamp, float value)
		{
			TimeStamp = timeStamp;
			Value = value;
		}

		/// <summary>
		/// Gets the timestamp.
		/// </summary>
		public DateTime TimeStamp { get; private set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		public float Value { get; private set; }
	}
}
