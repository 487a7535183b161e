using System;
using Dralevio.Longinus.Client.Net;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
    public interface ICounterSample
    {
		/// <summary>
		/// Gets the timestamp on which the sample was created.
		/// </summary>
		DateTime TimeStamp { get; }

		/// <summary>
		/// Gets the named value.
		/// </summary>
		float Value { get; }
	}
}
