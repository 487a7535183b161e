using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Hubs
{
	// The hub relays each connection a TCP server accepts to a connection of its own (the VNC
	// relay: TCP to a WebSocket). Declared here with what HubHost and its factories call; the
	// relaying itself (Hub.StartAsync and the connections) is not written yet.

	/// <summary>A connection of the hub.</summary>
	public interface IHubConnection
	{
		ILogger Log { get; set; }
	}

	/// <summary>A client of the hub.</summary>
	public interface IHubClient
	{
	}

	/// <summary>A client of the hub on the connection it was accepted on.</summary>
	public class HubClient : IHubClient
	{
		public HubClient(IHubConnection ak_Connection)
		{
			Connection = ak_Connection;
		}

		public IHubConnection Connection { get; }
	}

	/// <summary>Makes the hub's clients.</summary>
	public class HubClientFactory
	{
	}

	/// <summary>Serves a client of the hub.</summary>
	public interface IHubClientProcessor<T>
	{
	}

	/// <summary>Makes the processor that serves a client, with the context the client was admitted with.</summary>
	public interface IHubClientProcessorFactory<T>
	{
		IHubClientProcessor<T> Create(T ak_Client, ISecurityContext ak_SecurityContext);
	}

	/// <summary>Serves a client by coupling its connection with a second one.</summary>
	public class HubClientProcessorCouplingTwoConnections : IHubClientProcessor<IHubClient>
	{
		public HubClientProcessorCouplingTwoConnections(ISecurityContext ak_SecurityContext, HubClient ak_Client, IHubConnection ak_First, IHubConnection ak_Second)
		{
			SecurityContext = ak_SecurityContext;
			Client = ak_Client;
			First = ak_First;
			Second = ak_Second;
		}

		public ISecurityContext SecurityContext { get; }
		public HubClient Client { get; }
		public IHubConnection First { get; }
		public IHubConnection Second { get; }
	}

	/// <summary>Makes hub connections of accepted TCP sockets.</summary>
	public class TcpSocketConnectionFactory
	{
		public TcpSocketConnectionFactory(TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers)
		{
		}
	}

	/// <summary>Makes hub connections of WebSockets.</summary>
	public class WebSocketConnectionFactory
	{
		public WebSocketConnectionFactory(TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers)
		{
		}

		public IHubConnection Create(WebSocket ak_WebSocket, ISecurityContext ak_SecurityContext) => throw new NotImplementedException("The relay's WebSocket connection is not written yet.");
	}

	/// <summary>Accepts TCP connections on the end point and admits them by the security policy.</summary>
	public class TcpSocketServer<T>
	{
		public TcpSocketServer(ILoggerFactory ak_LoggerFactory, TcpSocketConnectionFactory ak_Connections, ISecurityPolicy<Socket> ak_Policy, IPEndPoint ak_EndPoint)
		{
			EndPoint = ak_EndPoint;
		}

		public IPEndPoint EndPoint { get; }
	}

	/// <summary>Serves the clients the server accepts, each with a processor of the factory.</summary>
	public sealed class Hub : IAsyncDisposable
	{
		private readonly TcpSocketServer<IHubConnection> mk_Server;

		public Hub(TcpSocketServer<IHubConnection> ak_Server, IHubClientProcessorFactory<IHubClient> ak_Processors, HubClientFactory ak_Clients)
		{
			mk_Server = ak_Server;
		}

		/// <summary>Raised when a client's connection closed.</summary>
		public event Action<IHubClientProcessor<IHubClient>> ConnectionClosed;

		public bool IsRunning => false;

		public Task StartAsync(CancellationToken ak_Token) => throw new NotImplementedException("The relay's hub is not written yet.");

		public Task StopAsync(CancellationToken ak_Token) => Task.CompletedTask;

		public ValueTask DisposeAsync() => default;

		public override string ToString() => $"hub on {mk_Server.EndPoint}";
	}
}
