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
	private HubHost m_HubHost;

	#endregion

	#region Constructor
	/// <summary>Constructor.</summary>
	/// <param name="p_Port">Passed to the hub host.</param>
	/// <param name="p_ServerUri">Server URI.</param>
	/// <param name="b_ValidateCertificate">Passed to the hub host.</param>
	public VncSession(Int32 p_Port, Uri p_ServerUri, Boolean b_ValidateCertificate)
	{
		// Prepare the hub host.
		this.m_HubHost = new HubHost(p_Port, p_ServerUri, b_ValidateCertificate);

		// Register for shutdown.
		this.m_HubHost.AddShutdownCallback(this.OnShutdownAsync);
	}
	#endregion

	#region Methods

	/// <summary>Start listening.</summary>
	public async Task StartAsync(CancellationToken p_Cancel)
	{
		// Start hub.
		await this.m_HubHost.StartHubAsync(p_Cancel).ConfigureAwait(false);

		// Start VNC session.
		await VncTools.StartVncSessionAsync(p_Cancel).ConfigureAwait(false);
	}

	/// <summary>Dispose <see cref="VncSession"/> asynchronously.</summary>
	/// <returns><see cref="ValueTask"/> instance.</returns>
	public async ValueTask DisposeAsync()
	{
		// Dispose hub host.
		if (this.m_HubHost is HubHost s_HubHost)
		{
			// Null.
			this.m_HubHost = null;

			// Stops the hub host.
			s_HubHost.RemoveShutdownCallback(this.OnShutdownAsync);
			await s_HubHost.StopHubAsync(CancellationToken.None);

			// Dispose.
			await s_HubHost.DisposeAsync();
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
