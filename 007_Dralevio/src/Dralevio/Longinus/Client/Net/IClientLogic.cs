namespace Dralevio.Longinus.Client.Net
{
	public interface IClientLogic
	{
		/// <summary>
		/// Determines if the Client logic is currently running.
		/// </summary>
		bool IsRunning { get; }

		/// <summary>
		/// Stops the Client logic.
		/// </summary>
		void Stop();

		/// <summary>
		/// Starts the Client logic.
		/// </summary>
		void Start();
	}
}
