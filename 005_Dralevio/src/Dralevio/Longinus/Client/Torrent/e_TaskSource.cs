using Dralevio.Common;
using Dralevio.Framework;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
	/// <summary>
	/// Source of a download task.
	/// </summary>
	public enum e_TaskSource
	{
		/// <summary>
		/// Task is taken from the blackboard.
		/// </summary>
		Blackboard = 0, // do not change numerical values

		/// <summary>
		/// Task is received through an interface.
		/// </summary>
		Interface = 1,
	}
}
