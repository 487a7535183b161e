using System.Net;
using System.Net.Sockets;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Vnc;

/// <summary>
/// Hosts a hub which accepts client connections on a TCP port.
/// </summary>
internal sealed class HubHost : IAsyncDisposable
{
  private static readonly ILogger s_log = LoggerFactory.Default.Create(nameof(HubHost));
  private readonly Hub _hub;

  private Func<Task>? _connectionsClosedEventHandlers;

  /// <summary>
  /// Initializes a new instance of the <see cref="HubHost"/> class.
  /// </summary>
  public HubHost(int port, Uri agentAuthority, bool validateServerCertificate)
  {
    IPEndPoint connectionEndpoint = new(IPAddress.IPv6Any, port);

    TcpSocketConnectionFactory tcpConnectionFactory = new(TaskScheduler.Default, new UnbufferedArrayPool<byte>());

    ConnectionSecurityPolicy securityPolicy = new(agentAuthority, validateServerCertificate);
    TcpSocketServer<IHubConnection> connectionServer = new(LoggerFactory.Default, tcpConnectionFactory, securityPolicy, connectionEndpoint);

    WebSocketConnectionFactory webSocketConnectionFactory = new(TaskScheduler.Default, new UnbufferedArrayPool<byte>());
    WebSocketHubClientProcessorFactory processorFactory = new(webSocketConnectionFactory);

    _hub = new(connectionServer, processorFactory, new HubClientFactory());

    _hub.ConnectionClosed += HubConnectionClosed;

    s_log.Info($"Starting communication server on port {port}, allowed agent: {agentAuthority}.");
  }

  public void AddShutdownCallback(Func<Task> handler)
  {
    Func<Task>? OriginalHandler = null;
    Func<Task>? NewHandler = null;
    Func<Task>? UpdatedHandler = _connectionsClosedEventHandlers;

    do
    {
      OriginalHandler = UpdatedHandler;
      NewHandler = (Func<Task>)Delegate.Combine(OriginalHandler, handler);

      UpdatedHandler = Interlocked.CompareExchange(ref _connectionsClosedEventHandlers, NewHandler, OriginalHandler);
    }
    while (UpdatedHandler != OriginalHandler);
  }

  public void RemoveShutdownCallback(Func<Task> handler)
  {
    Func<Task>? OriginalHandler = null;
    Func<Task>? NewHandler = null;
    Func<Task>? UpdatedHandler = _connectionsClosedEventHandlers;

    do
    {
      OriginalHandler = UpdatedHandler;
      NewHandler = (Func<Task>?)Delegate.Remove(OriginalHandler, handler);

      UpdatedHandler = Interlocked.CompareExchange(ref _connectionsClosedEventHandlers, NewHandler, OriginalHandler);
    }
    while (UpdatedHandler != OriginalHandler);
  }

  private void HubConnectionClosed(IHubClientProcessor<IHubClient> processor)
  {
    Func<Task>? handlers = _connectionsClosedEventHandlers;
    if (handlers != null)
    {
      _ = Task.Run(() => handlers.Invoke());
    }
  }

  /// <summary>
  /// Starts accepting incoming connections asynchronously.
  /// </summary>
  /// <param name="cancellationToken">A <see cref="CancellationToken"/> used to stop accepting connections.</param>
  /// <returns>
  /// A <see cref="Task"/> representing the asynchronous running of the server.
  /// </returns>
  public Task StartHubAsync(CancellationToken cancellationToken)
  {
    if (_hub.IsRunning)
    {
      return Task.CompletedTask;
    }

    s_log.Info($"Starting {_hub}.");
    return _hub.StartAsync(cancellationToken);
  }

  /// <summary>
  /// Stops accepting incoming connections asynchronously.
  /// </summary>
  /// <param name="cancellationToken">A <see cref="CancellationToken"/> used to stop the server.</param>
  /// <returns>
  /// A <see cref="Task"/> representing the asynchronous running of the server.
  /// </returns>
  public Task StopHubAsync(CancellationToken cancellationToken)
  {
    if (!_hub.IsRunning)
    {
      return Task.CompletedTask;
    }

    s_log.Info($"Stopping {_hub}.");
    return _hub.StopAsync(cancellationToken);
  }

  /// <summary>
  /// Asynchronously disposes this instance.
  /// </summary>
  /// <returns>
  /// A <see cref="ValueTask" /> representing the asynchronous dispose operation.
  /// </returns>
  public ValueTask DisposeAsync()
  {
    return _hub.DisposeAsync();
  }
}
