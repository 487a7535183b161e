using System;
using Microsoft;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
	/// <summary>
	/// Defines a Counter that collects performance data.
	/// </summary>
	public abstract class k_CounterBase : IDisposable
	{
		#region Helpers
		public abstract bool IsInitialized { get; }

		public abstract void Initialize();

		/// <summary>
		/// Collects the next value.
		/// </summary>
		/// <returns>The nextValue.</returns>
		/// <exception cref="Exception">If any error ocurred, that is an exception.</exception>
		public abstract float NextValue();
        #endregion //Helpers

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="al_Idx">Id of the counter.</param>
        /// <param name="ak_CounterDefinition">The <see cref="ICounterDefinition"/> the counter.</param>
        protected k_CounterBase(long al_Idx, ICounterDefinition ak_CounterDefinition)
		{
			Requires.NotNull(ak_CounterDefinition, nameof(ak_CounterDefinition));
			if (ak_CounterDefinition.CategoryName == null ||
					ak_CounterDefinition.CounterName == null ||
					ak_CounterDefinition.InstanceName == null ||
					ak_CounterDefinition.QueryInterval.Ticks < 1)
				throw new ArgumentException("Can not initialize counter with incomplete definition.");

			Idx = al_Idx;
			CounterDefinition = ak_CounterDefinition;
		}

		/// <summary>
		/// Gets Id of the counter.
		/// </summary>
		public long Idx { get; private set; }

		/// <summary>
		/// Gets <see cref="ICounterDefinition"/> the counter.
		/// </summary>
		public ICounterDefinition CounterDefinition { get; set; }

		/// <summary>
		/// Clean up actions.
		/// </summary>
		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
