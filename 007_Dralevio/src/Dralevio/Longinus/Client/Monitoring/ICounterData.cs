/*
 * Pairs one counter definition with the array of samples gathered for it.
 */
namespace Dralevio.Longinus.Client.Monitoring
{
    public interface ICounterData
    {
        ICounterDefinition CounterDefinition { get; }
        ICounterSample[] Data { get; }
    }
}
