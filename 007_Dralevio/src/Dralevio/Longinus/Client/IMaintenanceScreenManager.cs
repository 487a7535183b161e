using System;
using Microsoft;

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// Maintains the state of the maintenance screen and its action.
	/// </summary>
	public interface IMaintenanceScreenManager
	{
		event Action<bool> ActiveStateChanged;

		/// <summary>
		/// Activates the Maintenance screen and its action (e.g. Javascript file).
		/// </summary>
		void Activate();
		/// <summary>
		/// Deactivates the Maintenance screen and its action (e.g. Javascript file).
		/// </summary>
		void Deactivate();

		/// <summary>
		/// Gets whether the maintenance screen is currently active.
		/// </summary>
		bool IsOn { get; }
	}
}
