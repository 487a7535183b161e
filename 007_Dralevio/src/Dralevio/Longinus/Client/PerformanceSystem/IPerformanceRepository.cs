/*
 * Stores counter definitions, the counter collectors built for them and their samples. It returns
 * collected data for all counters or for one definition.
 */
using System;
using System.Collections.Generic;
using Dralevio.Longinus.Client.Net;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
    public interface IPerformanceRepository
    {
        ICounterDefinition[] CounterDefinitions
		{
			get;
			set;
		}
		IEnumerable<k_CounterBase> Counters { get; }
		void AddCounter(ICounterDefinition counterDefinition);
        /// <summary>
        /// Records one value for a collector at the given time.
        /// </summary>
        void AddSample(k_CounterBase counter, DateTime timeStamp, float value);
        void ClearCounterData();
        /// <summary>
        /// Clears data for one definition, bounded by a timestamp.
        /// </summary>
        void ClearCounterData(ICounterDefinition counterDefinition, DateTime youngerThan);
        IEnumerable<ICounterData> GetCounterData();
		IEnumerable<ICounterData> GetCounterData(ICounterDefinition ak_CounterDefinition);
	}
}
