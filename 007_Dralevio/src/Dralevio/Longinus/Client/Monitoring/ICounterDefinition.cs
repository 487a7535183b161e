using System;

namespace Dralevio.Longinus.Client.Monitoring
{
    /// <summary>
    /// Equals and Matches can disagree. Because Matches has no hash counterpart, lookups by Matches
    /// need a linear scan.
    /// </summary>
    public interface ICounterDefinition : IEquatable<ICounterDefinition>
    {
        string CategoryName { get; }
        string CounterName { get; }
        string InstanceName { get; }
        TimeSpan QueryInterval { get; }

        /// <summary>
        /// Like "generic" equals, but uses only some fields as matching criteria.See implementation.
        /// No equivalent to HashCode available (yet)
        /// </summary>
        /// <param name="ak_OtherDefinition"></param>
        /// <returns></returns>
        bool Matches( ICounterDefinition ak_OtherDefinition );
    }
}
