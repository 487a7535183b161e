using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
    /// <summary>
    /// Interface for a PerformanceMonitor
    /// reads framework performance counters and can notify us about new counter data samples. 
    /// </summary>
    public interface IPerformanceMonitor
    {
        event Action<ICounterDefinition, ICounterSample> SampleAdded;
        ICounterDefinition[] Counters { get; set; }
        void ClearCounterData(ICounterDefinition ak_CounterDefinition, DateTime ar_TimeStamp);
        bool ContainsCounter(ICounterDefinition ak_CounterDefinition);
        IEnumerable<ICounterData> GetCounterData();
        bool RemoveCounter(ICounterDefinition ak_CounterDefinition);
    }
}
