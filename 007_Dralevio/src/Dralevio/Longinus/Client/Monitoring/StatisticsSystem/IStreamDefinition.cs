/*
 * Names a statistics stream and gives the value type of its samples.
 */
using Dralevio.Longinus.Common;
using System;

namespace Dralevio.Longinus.Client.StatisticsSystem
{
    public interface IStreamDefinition
    {
        string Name { get; set; }
        e_StatisticsValueType ValueType { get; set; }
    }
}
