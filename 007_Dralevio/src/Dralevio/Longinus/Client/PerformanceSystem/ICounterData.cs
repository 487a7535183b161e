/*
 * Pairs one counter definition with its collected samples.
 */
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
    public interface ICounterData
	{
		ICounterDefinition CounterDefinition { get; }
		IEnumerable<ICounterSample> Data { get; }
	}
}
