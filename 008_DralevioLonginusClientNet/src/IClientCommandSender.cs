using System;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>Lets a job hold back the job after it for a while.</summary>
	public interface ISuspendNextJob
	{
		void Suspend(TimeSpan ar_SuspendInterval);
		bool IsNextJobSuspended { get; }
	}

	/// <summary>The connection a job sends its commands to the server through.</summary>
	public interface IClientCommandSender
	{
		IClientCommandFactory CommandFactory { get; }
		IClientConnectionContext Context { get; }

		/// <summary>Sends the command to the server and completes with its response.</summary>
		Task SendCommandAsync(IClientCommand ak_Command, string as_SenderAddress);
	}
}
