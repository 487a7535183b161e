/*
 * One counter reading: a float value with its timestamp.
 */
using System;

namespace Dralevio.Longinus.Client.Monitoring
{
    public interface ICounterSample
    {
        DateTime TimeStamp { get; }
        float Value { get; }
    }
}
