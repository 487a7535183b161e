using System;
using System.Threading;
using System.Threading.Tasks;

using Dralevio.Longinus.Client.Vnc;

#region Class VncSession

/// <summary>Starts and stops the hub host and the VNC session.</summary>
internal sealed class VncSession : IAsyncDisposable
{

	#region Fields

	/// <summary>Hub host.</summary>
	private HubHost m_VncTask;

	#endregion

	#region Constructor
	/// <summary>Constructor.</summary>
	/// <param name="p_ClickDelay">Passed to the hub host.</param>
	/// <param name="p_ServerUri">Server URI.</param>
	/// <param name="b_Insecure">Passed to the hub host.</param>
	public VncSession(Int32 p_ClickDelay, Uri p_ServerUri, Boolean b_Insecure)
	{
		// Prepare the hub host.
		this.m_VncTask = new HubHost(p_ClickDelay, p_ServerUri, b_Insecure);

		// Register for shutdown.
		this.m_VncTask.AddShutdownCallback(this.OnShutdownAsync);
	}
	#endregion

	#region Methods

	/// <summary>Start listening.</summary>
	public async Task StartAsync(CancellationToken p_Cancel)
	{
		// Start hub.
		await this.m_VncTask.StartHubAsync(p_Cancel).ConfigureAwait(false);

		// Start VNC session.
		await VncTools.StartVncSessionAsync(p_Cancel).ConfigureAwait(false);
	}

	/// <summary>Dispose <see cref="VncSession"/> asynchronously.</summary>
	/// <returns><see cref="ValueTask"/> instance.</returns>
	public async ValueTask DisposeAsync()
	{
		// Dispose hub host.
		if (this.m_VncTask is HubHost s_VncTask)
		{
			// Null.
			this.m_VncTask = null;

			// Stops the hub host.
			s_VncTask.RemoveShutdownCallback(this.OnShutdownAsync);
			await s_VncTask.StopHubAsync(CancellationToken.None);

			// Dispose.
			await s_VncTask.DisposeAsync();
		}
	}

	/// <summary>Gets called when the hub host shuts down.</summary>
	/// <returns><see cref="Task"/> instance.</returns>
	private Task OnShutdownAsync()
	{
		return Task.CompletedTask;
	}

	#endregion
}

#endregion
