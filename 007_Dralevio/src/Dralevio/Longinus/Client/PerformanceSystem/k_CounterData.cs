/*
 * Holds a counter definition with its samples, both set only in the constructor. A null sample
 * sequence is replaced by an empty one, so Data is never null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
	public class k_CounterData : ICounterData
	{
		public k_CounterData(ICounterDefinition counterDefinition, IEnumerable<ICounterSample> data)
		{
			CounterDefinition = counterDefinition;
			Data = data ?? Enumerable.Empty<ICounterSample>();
		}

		public ICounterDefinition CounterDefinition { get; private set; }

		public IEnumerable<ICounterSample> Data { get; private set; }

		#region Object overrides
		public override string ToString()
		{
			// Count() enumerates Data on each call, so three samples append " (3)".
			return $"{CounterDefinition} ({Data.Count()})";
		}
		#endregion
	}
}
