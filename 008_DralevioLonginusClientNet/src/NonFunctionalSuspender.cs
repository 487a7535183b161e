using System;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>A suspender that suspends nothing, for commands given to a job outside the job queue.</summary>
	public sealed class NonFunctionalSuspender : ISuspendNextJob
	{
		public static readonly NonFunctionalSuspender Default = new NonFunctionalSuspender();

		public void Suspend(TimeSpan ar_SuspendInterval)
		{
		}

		public bool IsNextJobSuspended => false;
	}
}
