/*
 * Implements IStatisticsManager as a no-op. Every add, definition and clear call discards its
 * input, and the queries shown report no streams, no data and no definitions. SampleAdded is never
 * raised, so subscribers are never notified. It can stand in wherever an IStatisticsManager is
 * required but no statistics should be kept.
 */
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Empty statistics manager.
/// </summary>
internal sealed class StatisticsManager : IStatisticsManager
{
  /// <inheritdoc />
  public event Action<IStatisticsManager> SampleAdded;

  /// <inheritdoc />
  public void AddData<T>(string streamName, IEnumerable<IStatisticsSample<T>> samples)
  {
  }

  /// <inheritdoc />
  public void AddData<T>(string streamName, IStatisticsSample<T> sample)
  {
  }

  /// <inheritdoc />
  public void AddDefinition(IStreamDefinition streamDefinition)
  {
  }

  /// <inheritdoc />
  public void ClearData()
  {
  }

  /// <inheritdoc />
  public void ClearData(string streamName)
  {
  }

  /// <inheritdoc />
  public void ClearData(DateTime before)
  {
  }

  /// <inheritdoc />
  public void ClearData(string streamName, DateTime before)
  {
  }

  /// <inheritdoc />
  public bool ContainsDefinition(string streamName)
  {
    // Callers therefore treat every stream as undefined.
    return false;
  }

  /// <inheritdoc />
  public IEnumerable<IStreamData> GetData()
  {
    return Enumerable.Empty<IStreamData>();
  }

  /// <inheritdoc />
  public IStreamData GetData(string streamName)
  {
    throw new NotImplementedException();
  }

  /// <inheritdoc />
  public IEnumerable<IStreamDefinition> GetDefinitions()
  {
    // Always empty, since AddDefinition stores nothing.
    return Enumerable.Empty<IStreamDefinition>();
  }

  /// <inheritdoc />
  public bool RemoveDefiniton(string streamName)
  {
    throw new NotImplementedException();
  }
}
