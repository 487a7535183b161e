/*
 * Holds a stream's definition and returns its samples typed as the caller's T.
 */
namespace Dralevio.Longinus.Client.StatisticsSystem
{
    using Dralevio.Longinus.Common;

    public interface IStreamData
    {
        IStreamDefinition StreamDefinition { get; }
        IStatisticsSample<T>[] GetData<T>();
    }
}
