using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;

/// <summary>
/// Describes a stream data transfer object
/// </summary>
internal sealed class StatisticsStreamData : IStreamData
{
  private IStreamDefinition? _streamDefinition;
  private IStatisticsSample<object>[]? _data;

  /// <summary>
  /// Initializes a new instance of the <see cref="StatisticsStreamData"/> class.
  /// </summary>
  public StatisticsStreamData()
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="StatisticsStreamData"/> class.
  /// </summary>
  public StatisticsStreamData(IStreamDefinition? streamDefinition, IStatisticsSample<object>[]? samples)
  {
    _streamDefinition = streamDefinition;
    _data = samples;
  }

  /// <summary>
  /// Gets the stream definition.
  /// </summary>
  public IStreamDefinition? StreamDefinition => _streamDefinition;

  /// <summary>
  /// Sets the stream definition.
  /// </summary>
  public void SetStreamDefinition(IStreamDefinition streamDefinition)
  {
    _streamDefinition = streamDefinition;
  }

  /// <summary>
  ///  Returns the samples with their values converted to <typeparamref name="T"/>.
  /// </summary>
  public IStatisticsSample<T>[] GetData<T>()
  {
    IStatisticsSample<T>[] returnArray = new IStatisticsSample<T>[_data?.Length ?? 0];

    if (_data is not null)
    {
      int index = 0;

      foreach (IStatisticsSample<object> sample in _data)
      {
        returnArray[index] = new k_StatisticsSample<T>(sample.UtcTimeStamp, (T)Convert.ChangeType(sample.Value, typeof(T)));
        index++;
      }
    }

    return returnArray;
  }
}
