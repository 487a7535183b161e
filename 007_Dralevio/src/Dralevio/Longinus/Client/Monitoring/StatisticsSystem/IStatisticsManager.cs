/*
 * Stores named sample streams. Each stream has a definition with a value type and receives
 * timestamped samples through AddData. The ClearData overloads drop all data, data up to a time,
 * one stream's data, or one stream's data up to a time. SampleAdded hands the manager itself to
 * its handlers.
 */
using System;
using System.Collections.Generic;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem
{
    public interface IStatisticsManager
    {
        event Action<IStatisticsManager> SampleAdded;
        void AddData<T>(string as_StreamName, IStatisticsSample<T> ak_Sample);
        void AddData<T>(string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples);
        void AddDefinition(IStreamDefinition ak_StreamDefinition);
        void ClearData();
        void ClearData(DateTime ar_TimeStamp);
        void ClearData(string as_StreamName);
        void ClearData(string as_StreamName, DateTime ar_TimeStamp);
        bool ContainsDefinition(string as_StreamName);
        IEnumerable<IStreamData> GetData();
        IStreamData GetData(string as_StreamName);
        IEnumerable<IStreamDefinition> GetDefinitions();
        bool RemoveDefiniton(string as_StreamName);
    }
}
