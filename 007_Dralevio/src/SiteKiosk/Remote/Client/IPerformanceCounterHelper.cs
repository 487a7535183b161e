using Dralevio.Longinus.Client.PerformanceSystem;

namespace SiteKiosk.Remote.Client
{
	/// <summary>
	/// Helper object that "translates" <see cref="ICounterDefinition"/>s into <see cref="k_CounterBase"/>s providing collectors while hiding the <code>System</code> dependency.
	/// </summary>
	public interface IPerformanceCounterHelper
	{
		/// <summary>
		/// Creates a <see cref="k_CounterBase"/> collector instance.
		/// </summary>
		/// <param name="id">The counter id/idx.</param>
		/// <param name="definition">The <see cref="ICounterDefinition"/> of the collector.</param>
		/// <returns>Instance of <see cref="k_CounterBase"/>.</returns>
		k_CounterBase CreateCounter(long id, ICounterDefinition definition);

		/// <summary>
		/// Expands the provided counter definition to the final counter definitions that can be instatiated.
		/// </summary>
		/// <param name="counterDefinition">The counter description, to be expanded.</param>
		/// <returns>Expanded counter instances.</returns>
		ICounterDefinition[] ExpandCounterDefinition(ICounterDefinition counterDefinition);

		/// <summary>
		/// Closes all native shared resources.
		/// </summary>
		void CloseSharedResources();
	}
}
