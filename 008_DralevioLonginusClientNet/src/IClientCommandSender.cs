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

	/// <summary>A suspender for commands outside the job runner: it holds nothing back.</summary>
	public sealed class NonFunctionalSuspender : ISuspendNextJob
	{
		public static readonly NonFunctionalSuspender Default = new NonFunctionalSuspender();

		public void Suspend(TimeSpan ar_SuspendInterval)
		{
		}

		public bool IsNextJobSuspended => false;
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
