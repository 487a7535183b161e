using System;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Processing
{
	/// <summary>
	/// Base of a service that runs until it is stopped: StartAsync calls OnStartAsync, StopAsync
	/// cancels StopCancellationToken and then calls OnStopAsync.
	/// </summary>
	public abstract class ProcessorWithCancellationToken : IDisposable
	{
		private CancellationTokenSource mk_Stop = new CancellationTokenSource();

		protected ProcessorWithCancellationToken()
		{
			Log = LoggerFactory.Default.Create(GetType());
		}

		protected ILogger Log { get; }

		protected CancellationToken StopCancellationToken => mk_Stop.Token;

		public Task StartAsync()
		{
			if (mk_Stop.IsCancellationRequested)
				mk_Stop = new CancellationTokenSource();
			return OnStartAsync();
		}

		public Task StopAsync()
		{
			mk_Stop.Cancel();
			return OnStopAsync();
		}

		/// <summary>Stops the service.</summary>
		public void Dispose() => StopAsync().GetAwaiter().GetResult();

		protected abstract Task OnStartAsync();

		protected abstract Task OnStopAsync();
	}
}
