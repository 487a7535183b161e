using System;

namespace Dralevio.Longinus.Client.Screenshot
{
	/// <summary>
	/// Thrown when a screenshot information file could not be interpreted.
	/// </summary>
	public class InfoFileCorruptedException : Exception
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="innerException">The original exception.</param>
		public InfoFileCorruptedException(Exception innerException) : base("Failed to parse the information file", innerException) { }
	}
}
