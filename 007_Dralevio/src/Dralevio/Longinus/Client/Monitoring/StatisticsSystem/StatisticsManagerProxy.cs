/*
 * Implements IStatisticsManager by passing each method's arguments unchanged to base.Inner, which
 * ServiceProxyBase<IStatisticsManager> provides. That base class receives the service locator from
 * the constructor. No method adds checks, caching or conversion, so results and exceptions are
 * those of the inner instance. For example, an ArgumentOutOfRangeException from AddData reaches
 * the AddDataNDefinition extensions unchanged, and they use it to create a missing definition.
 */
using System;
using System.Collections.Generic;
using Dralevio.Common.Components;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Monitoring.StatisticsSystem
{
    public class StatisticsManagerProxy : ServiceProxyBase<IStatisticsManager>, IStatisticsManager
    {
        /// <summary>
        /// The locator goes only to the base class; this class keeps no state of its own.
        /// </summary>
        public StatisticsManagerProxy(IServiceLocator svLocator) : base(svLocator)
        {
        }

        public void AddData<T>(string as_StreamName, IStatisticsSample<T> ak_Sample)
        {
            base.Inner.AddData<T>(as_StreamName, ak_Sample);
        }

        /// <summary>
        /// Batch add is forwarded as its own call rather than split into single-sample calls, so
        /// the inner manager sees one call per batch.
        /// </summary>
        public void AddData<T>(string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples)
        {
            base.Inner.AddData<T>(as_StreamName, ak_Samples);
        }

        public void AddDefinition(IStreamDefinition ak_StreamDefinition)
        {
            base.Inner.AddDefinition(ak_StreamDefinition);
        }

        public void ClearData()
        {
            base.Inner.ClearData();
        }

        public void ClearData(DateTime ar_TimeStamp)
        {
            base.Inner.ClearData(ar_TimeStamp);
        }

        public void ClearData(string as_StreamName)
        {
            base.Inner.ClearData(as_StreamName);
        }

        /// <summary>
        /// Both the stream name and the cutoff time go to the inner manager, which decides which
        /// samples count as up to that time.
        /// </summary>
        public void ClearData(string as_StreamName, DateTime ar_TimeStamp)
        {
            base.Inner.ClearData(as_StreamName, ar_TimeStamp);
        }

        public bool ContainsDefinition(string as_StreamName)
        {
            return base.Inner.ContainsDefinition(as_StreamName);
        }

        public IStreamData[] GetData()
        {
            return base.Inner.GetData();
        }

        /// <summary>
        /// Nothing is looked up here; an unknown name yields whatever the inner manager returns or
        /// throws.
        /// </summary>
        public IStreamData GetData(string as_StreamName)
        {
            return base.Inner.GetData(as_StreamName);
        }

        public IStreamDefinition GetDefinition(string as_StreamName)
        {
            return base.Inner.GetDefinition(as_StreamName);
        }

        public IEnumerable<IStreamDefinition> GetDefinitions()
        {
            return base.Inner.GetDefinitions();
        }

        public bool RemoveDefiniton(string as_StreamName)
        {
            return base.Inner.RemoveDefiniton(as_StreamName);
        }
    }
}
