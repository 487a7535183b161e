using System;
using System.Linq;

namespace Dralevio.Longinus.Client.Monitoring
{
    /// <summary>
    /// The performance monitor is a service that allows to periodically query performance counters of the local
    /// machine. Via the counters property, clients can define a set of counters that shoud be monitored.
    /// This set can be modified at any time, the internal periodic query timer is activated immediately.
    /// 
    /// The counter data is available via the GetCounterData method.
    /// 
    /// To optimize space usage of the monitor, clients should delete counter data in regular time intervals using
    /// one of the ClearCounterData method overloads.
    /// </summary>
    public interface IPerformanceMonitor
    {
        /// <summary>
        /// Get or set the currently defined counter definitions.
        /// </summary>
        ICounterDefinition[] Counters { get; set; }

        /// <summary>
        /// Adds the given counter definition to the existing set of counters.
        /// If the counter definition exists as defined by the Matches method (see ICounterDefinition),
        /// the monitor changes to the new interval from the definition.
        /// </summary>
        /// <param name="ak_CounterDefinition"></param>
        void AddCounter( ICounterDefinition ak_CounterDefinition );

        /// <summary>
        /// Deletes all counter data.
        /// </summary>
        void ClearCounterData();
        
        /// <summary>
        /// Deletes all counter data for each counter, that has been gathered until the given time.
        /// </summary>
        /// <param name="ar_TimeStamp"></param>
        void ClearCounterData( DateTime ar_TimeStamp );

        /// <summary>
        /// Deletes all counter data, that has been gathered for the matching counter (see ICounterDefinition,Matches)
        /// </summary>
        /// <param name="ak_CounterDefinition"></param>
        void ClearCounterData( ICounterDefinition ak_CounterDefinition );

        /// <summary>
        /// Deletes all counter data, that has been gathered for the matching counter (see ICounterDefinition,Matches)
        /// until (and including) the given time.
        /// </summary>
        /// <param name="ak_CounterDefinition"></param>
        /// <param name="ar_TimeStamp"></param>
        void ClearCounterData( ICounterDefinition ak_CounterDefinition, DateTime ar_TimeStamp );

        /// <summary>
        /// Determines whether the performance monitor contains a specific counter definition.
        /// Returns true if the performance monitor contains an element that has matching criteria for the provided
        /// counter definition compared to the existing counters in this monitor
        /// </summary>
        /// <param name="ak_CounterDefinition"></param>
        /// <returns></returns>
        bool ContainsCounter( ICounterDefinition ak_CounterDefinition );

        /// <summary>
        /// Returns all currently gathered counter data per counter.
        /// </summary>
        /// <returns></returns>
        ICounterData[] GetCounterData();

        /// <summary>
        /// gets all currently gathered counter data for the given counter
        /// </summary>
        /// <param name="ak_CounterDefinition"></param>
        /// <returns></returns>
        ICounterData[] GetCounterData( ICounterDefinition ak_CounterDefinition );

        /// <summary>
        /// removes the matching counter from the monitor
        /// </summary>
        /// <param name="ak_CounterDefinition"></param>
        /// <returns></returns>
        bool RemoveCounter( ICounterDefinition ak_CounterDefinition );

        /// <summary>
        /// Returns whether the performance monitor is currently gathering data.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// (Re)Starts the performance monitor.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the performance monitor but leaves the gathered data intact.
        /// </summary>
        void Stop();
    }
}
