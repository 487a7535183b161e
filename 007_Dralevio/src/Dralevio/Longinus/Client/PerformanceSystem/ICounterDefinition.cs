using System;
using Dralevio.Longinus.Client.Net;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
	/// <summary>
	/// A counter definition.
	/// </summary>
	public interface ICounterDefinition : IEquatable<ICounterDefinition>
	{
		/// <summary>
		/// Gets the category name.
		/// </summary>
		string CategoryName { get; }

		/// <summary>
		/// Gets the counter name.
		/// </summary>
		string CounterName { get; }

		/// <summary>
		/// Gets the instance, if null undefined.
		/// </summary>
		string InstanceName { get; }

		/// <summary>
		/// Gets the query interval, if negative undefined.
		/// </summary>
		TimeSpan QueryInterval { get; }

		/// <summary>
		/// Gets whether the customized object matches the provided definition.
		/// </summary>
		/// <param name="ak_OtherDefinition">The definition to compare to.</param>
		/// <returns>True, if matches.</returns>
		bool Matches(ICounterDefinition ak_OtherDefinition);
    }
}
