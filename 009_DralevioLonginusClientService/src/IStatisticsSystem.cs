using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Service
{
  /// <summary>
  /// Statisitics system for collecting and storing stream events.
  /// Useful for collecting client performance information for long periods of time
  /// and storing that information with a minimum amount of computer resources.
  /// </summary>
  [ServiceContract]
  public interface IStatisticsSystem
  {
    #region Adding samples ............................................................................................

    /// <summary>Adds a sample to a stream</summary>
    /// <param name="as_StreamName">Unique name for this stream</param>
    /// <param name="ar_UtcTimeStamp">Time, universal time (GMT)</param>
    /// <param name="ak_Value">Any valid boolean</param>
    [OperationContract]
    void AddSampleBoolean(string as_StreamName, DateTime ar_UtcTimeStamp, bool ak_Value);

    /// <summary>Adds a series of samples to the same stream - performance optimized call for recording multiple boolean event occurances</summary>
    /// <param name="as_StreamName">a stream name</param>
    /// <param name="ak_UtcTimeStamps">list of time stamps</param>
    /// <param name="ak_Values">list of values</param>
    [OperationContract]
    void AddSamplesBoolean(string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<bool> ak_Values);

    /// <summary>Adds a sample to a stream</summary>
    /// <param name="as_StreamName">Unique name for this stream</param>
    /// <param name="ar_UtcTimeStamp">Time, universal time (GMT)</param>
    /// <param name="ak_Value">Any valid double</param>
    [OperationContract]
    void AddSampleDouble(string as_StreamName, DateTime ar_UtcTimeStamp, double ak_Value);

    /// <summary>Adds a series of samples to the same stream - performance optimized call for recording multiple double event occurrences</summary>
    /// <param name="as_StreamName">a stream name</param>
    /// <param name="ak_UtcTimeStamps">list of time stamps</param>
    /// <param name="ak_Values">list of values</param>
    [OperationContract]
    void AddSamplesDouble(string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<double> ak_Values);

    /// <summary>Adds a sample to a stream</summary>
    /// <param name="as_StreamName">Unique name for this stream</param>
    /// <param name="ar_UtcTimeStamp">Time, universal time (GMT)</param>
    /// <param name="ak_Value">Any valid long</param>
    [OperationContract]
    void AddSampleLong(string as_StreamName, DateTime ar_UtcTimeStamp, long ak_Value);

    /// <summary>Adds a series of samples to the same stream - performance optimized call for recording multiple long event occurrences </summary>
    /// <param name="as_StreamName">a stream name</param>
    /// <param name="ak_UtcTimeStamps">list of time stamps</param>
    /// <param name="ak_Values">list of values</param>
    [OperationContract]
    void AddSamplesLong(string as_StreamName, IEnumerable<DateTime> ak_UtcTimeStamps, IEnumerable<long> ak_Values);
    #endregion Adding samples .........................................................................................
  }
}
