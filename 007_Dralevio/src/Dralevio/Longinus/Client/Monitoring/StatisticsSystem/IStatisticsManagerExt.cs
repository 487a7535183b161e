/*
 * Adds convenience overloads to IStatisticsManager. The AddData variants build k_StatisticsSample
 * objects from a timestamp and a value, or from two parallel sequences. The AddDataNDefinition
 * variants retry once after creating a missing stream definition. On that path an
 * ArgumentOutOfRangeException from the first AddData is taken to mean the stream has no
 * definition. The stream's e_StatisticsValueType is then derived from T through the static
 * valuesTypes table, a k_StreamDefinition is added, and the same call is repeated.
 */
using System;
using System.Collections.Generic;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem
{
    public static class IStatisticsManagerExt
    {
        /// <summary>
        /// Maps the five supported CLR types to their value types. It is filled once in the static
        /// constructor, and after that it is only searched with Find.
        /// </summary>
        private static readonly List<KeyValuePair<Type, e_StatisticsValueType>> valuesTypes;
        static IStatisticsManagerExt()
        {
            valuesTypes = new List<KeyValuePair<Type, e_StatisticsValueType>>(10);
            valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(bool), e_StatisticsValueType.Boolean));
            valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(int), e_StatisticsValueType.Int32));
            valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(long), e_StatisticsValueType.Int64));
            valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(double), e_StatisticsValueType.Double));
            valuesTypes.Add(new KeyValuePair<Type, e_StatisticsValueType>(typeof(float), e_StatisticsValueType.Float));
        }

        /// <summary>
        /// Reverse of valuesTypes: turns a value type back into a CLR type. Any enum value outside
        /// the five handled cases falls back to typeof(object).
        /// </summary>
        private static Type DetectType(e_StatisticsValueType ae_ValueType)
        {
            switch (ae_ValueType)
            {
                case e_StatisticsValueType.Int32:
                    return typeof(int);
                case e_StatisticsValueType.Int64:
                    return typeof(long);
                case e_StatisticsValueType.Float:
                    return typeof(float);
                case e_StatisticsValueType.Double:
                    return typeof(double);
                case e_StatisticsValueType.Boolean:
                    return typeof(bool);
                default:
                    return typeof(object);
            }
        }

        private static e_StatisticsValueType DetectValueType(Type type)
        {
            // Find returns default(KeyValuePair) when nothing matches, and that default has a null
            // Key, which is the miss test below. Matching is by exact Type, so typeof(int?) or
            // typeof(short) finds nothing and throws.
            var found = valuesTypes.Find(pair => pair.Key == type);
            if (found.Key == null)
            {
                throw new ArgumentException("Unable to map type " + type + " to statistics value type");
            }

            return found.Value;
        }

        /// <summary>
        /// Replaces a definition by name: it removes any existing one, ignoring whether
        /// RemoveDefiniton found it, and then adds the new one.
        /// </summary>
        public static void UpdateDefinition(this IStatisticsManager ak_StatisticsManager, IStreamDefinition ak_StreamDefinition)
        {
            ak_StatisticsManager.RemoveDefiniton(ak_StreamDefinition.Name);
            ak_StatisticsManager.AddDefinition(ak_StreamDefinition);
        }

        /// <summary>
        /// Tries the batch add first. Only an ArgumentOutOfRangeException leads to a new definition
        /// and a second add; any other exception propagates at once. On the retry the same
        /// ak_Samples is passed again, so a one-shot sequence may already be consumed. A second
        /// failure, or an ArgumentException from DetectValueType for an unmapped T, reaches the
        /// caller.
        /// </summary>
        public static void AddDataNDefinition<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples)
        {

            try
            {
                ak_StatisticsManager.AddData<T>(as_StreamName, ak_Samples);
            }
            catch (ArgumentOutOfRangeException)
            {
                ak_StatisticsManager.AddDefinition(new k_StreamDefinition(as_StreamName, DetectValueType(typeof(T))));
                ak_StatisticsManager.AddData<T>(as_StreamName, ak_Samples);
            }
        }

        public static void AddData<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, DateTime ar_UtcTimeStamp, T ak_Value)
        {
            // Resolves to the interface's single-sample AddData, since an instance method with
            // this signature exists.
            ak_StatisticsManager.AddData<T>(as_StreamName, new k_StatisticsSample<T>(ar_UtcTimeStamp, ak_Value));
        }

        public static void AddDataNDefinition<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, DateTime ar_UtcTimeStamp, T ak_Value)
        {
            try
            {
                // Calls the timestamp-and-value extension overload above; the retry below repeats
                // it after adding a definition whose value type comes from T.
                IStatisticsManagerExt.AddData<T>(ak_StatisticsManager, as_StreamName, ar_UtcTimeStamp, ak_Value);
            }
            catch (ArgumentOutOfRangeException)
            {
                ak_StatisticsManager.AddDefinition(new k_StreamDefinition(as_StreamName, DetectValueType(typeof(T))));
                IStatisticsManagerExt.AddData<T>(ak_StatisticsManager, as_StreamName, ar_UtcTimeStamp, ak_Value);
            }
        }

        /// <summary>
        /// Pairs timestamps with values by position and stops at the shorter sequence. For example,
        /// three timestamps and two values give two samples, and the third timestamp is dropped.
        /// Empty input yields an empty list, which is still passed to the manager.
        /// </summary>
        public static void AddData<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<T> ak_Values)
        {
            List<IStatisticsSample<T>> sampleList = new List<IStatisticsSample<T>>();
            // The value enumerator is advanced by hand alongside the foreach over timestamps;
            // using disposes it even if building a sample throws.
            using (var enumerator = ak_Values.GetEnumerator())
            {
                foreach (var t in ak_UtcTimeStamps)
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    sampleList.Add(new k_StatisticsSample<T>(t, enumerator.Current));
                }
            }

            ak_StatisticsManager.AddData<T>(as_StreamName, sampleList);
        }

        public static void AddDataNDefinition<T>(this IStatisticsManager ak_StatisticsManager, string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<T> ak_Values)
        {
            try
            {
                // On the retry path both sequences are enumerated a second time by the pairing
                // overload.
                IStatisticsManagerExt.AddData<T>(ak_StatisticsManager, as_StreamName, ak_UtcTimeStamps, ak_Values);
            }
            catch (ArgumentOutOfRangeException)
            {
                ak_StatisticsManager.AddDefinition(new k_StreamDefinition(as_StreamName, DetectValueType(typeof(T))));
                IStatisticsManagerExt.AddData<T>(ak_StatisticsManager, as_StreamName, ak_UtcTimeStamps, ak_Values);
            }
        }
    }
}
