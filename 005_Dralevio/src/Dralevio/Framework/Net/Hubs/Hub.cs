using System;
using System.Collections.Generic;
using System.Linq;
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
	// relay: each TCP connection, once the security policy admitted it with a WebSocket to the
	// repeater, is coupled with that WebSocket, and the bytes pass both ways until one side ends).

	/// <summary>A connection of the hub: bytes in and out.</summary>
	public interface IHubConnection : IDisposable
	{
		ILogger Log { get; set; }

		/// <summary>Sends what arrives on this connection to the target until this connection ends.</summary>
		Task CopyToAsync(IHubConnection ak_Target, CancellationToken ak_Token);

		Task SendAsync(ArraySegment<byte> ak_Data, CancellationToken ak_Token);
	}

	/// <summary>A connection whose bytes are read into buffers of its pool, on its scheduler.</summary>
	public abstract class HubConnection : IHubConnection
	{
		private readonly TaskScheduler mk_Scheduler;
		private readonly UnbufferedArrayPool<byte> mk_Buffers;

		protected HubConnection(TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers)
		{
			mk_Scheduler = ak_Scheduler;
			mk_Buffers = ak_Buffers;
		}

		public ILogger Log { get; set; } = LoggerFactory.Default.Create(typeof(HubConnection));

		/// <summary>Reads what arrives into the buffer; 0 when the connection ended.</summary>
		protected abstract Task<int> ReceiveAsync(ArraySegment<byte> ak_Buffer, CancellationToken ak_Token);

		public abstract Task SendAsync(ArraySegment<byte> ak_Data, CancellationToken ak_Token);

		public abstract void Dispose();

		public Task CopyToAsync(IHubConnection ak_Target, CancellationToken ak_Token)
		{
			return Task.Factory.StartNew(async () =>
			{
				byte[] lk_Buffer = mk_Buffers.Rent(16384);
				try
				{
					int li_Count;
					while ((li_Count = await ReceiveAsync(new ArraySegment<byte>(lk_Buffer), ak_Token).ConfigureAwait(false)) > 0)
						await ak_Target.SendAsync(new ArraySegment<byte>(lk_Buffer, 0, li_Count), ak_Token).ConfigureAwait(false);
				}
				finally
				{
					mk_Buffers.Return(lk_Buffer);
				}
			}, ak_Token, TaskCreationOptions.DenyChildAttach, mk_Scheduler).Unwrap();
		}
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
		public IHubClient Create(IHubConnection ak_Connection) => new HubClient(ak_Connection);
	}

	/// <summary>Serves a client of the hub until its connection ends.</summary>
	public interface IHubClientProcessor<T> : IDisposable
	{
		Task RunAsync(CancellationToken ak_Token);
	}

	/// <summary>Makes the processor that serves a client, with the context the client was admitted with.</summary>
	public interface IHubClientProcessorFactory<T>
	{
		IHubClientProcessor<T> Create(T ak_Client, ISecurityContext ak_SecurityContext);
	}

	/// <summary>Serves a client by coupling its connection with a second one: bytes pass both ways until either ends, then both are closed.</summary>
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

		public async Task RunAsync(CancellationToken ak_Token)
		{
			using (var lk_Stop = CancellationTokenSource.CreateLinkedTokenSource(ak_Token))
			{
				Task[] lk_Copies = { First.CopyToAsync(Second, lk_Stop.Token), Second.CopyToAsync(First, lk_Stop.Token) };
				Task lk_Ended = await Task.WhenAny(lk_Copies).ConfigureAwait(false);
				if (lk_Ended.IsFaulted)
					First.Log.Debug(lk_Ended.Exception.GetBaseException(), "Relay ended: {0}", lk_Ended.Exception.GetBaseException().Message);
				lk_Stop.Cancel();
				Dispose();
				await Task.WhenAll(lk_Copies.Select(t => t.ContinueWith(_ => { }, TaskScheduler.Default))).ConfigureAwait(false);
			}
		}

		public void Dispose()
		{
			First.SafeDispose(First.Log);
			Second.SafeDispose(Second.Log);
		}
	}

	/// <summary>A hub connection over an accepted TCP socket.</summary>
	public sealed class TcpSocketConnection : HubConnection
	{
		private readonly NetworkStream mk_Stream;

		public TcpSocketConnection(Socket ak_Socket, TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers) : base(ak_Scheduler, ak_Buffers)
		{
			mk_Stream = new NetworkStream(ak_Socket, true);
		}

		protected override Task<int> ReceiveAsync(ArraySegment<byte> ak_Buffer, CancellationToken ak_Token) => mk_Stream.ReadAsync(ak_Buffer.Array, ak_Buffer.Offset, ak_Buffer.Count, ak_Token);

		public override Task SendAsync(ArraySegment<byte> ak_Data, CancellationToken ak_Token) => mk_Stream.WriteAsync(ak_Data.Array, ak_Data.Offset, ak_Data.Count, ak_Token);

		public override void Dispose() => mk_Stream.Dispose();
	}

	/// <summary>Makes hub connections of accepted TCP sockets.</summary>
	public class TcpSocketConnectionFactory
	{
		private readonly TaskScheduler mk_Scheduler;
		private readonly UnbufferedArrayPool<byte> mk_Buffers;

		public TcpSocketConnectionFactory(TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers)
		{
			mk_Scheduler = ak_Scheduler;
			mk_Buffers = ak_Buffers;
		}

		public IHubConnection Create(Socket ak_Socket) => new TcpSocketConnection(ak_Socket, mk_Scheduler, mk_Buffers);
	}

	/// <summary>A hub connection over a WebSocket: binary messages in and out; a close message ends it.</summary>
	public sealed class WebSocketConnection : HubConnection
	{
		private readonly WebSocket mk_Socket;
		private readonly SemaphoreSlim mk_Sending = new SemaphoreSlim(1, 1);

		public WebSocketConnection(WebSocket ak_Socket, TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers) : base(ak_Scheduler, ak_Buffers)
		{
			mk_Socket = ak_Socket;
		}

		protected override async Task<int> ReceiveAsync(ArraySegment<byte> ak_Buffer, CancellationToken ak_Token)
		{
			WebSocketReceiveResult lk_Result = await mk_Socket.ReceiveAsync(ak_Buffer, ak_Token).ConfigureAwait(false);
			return lk_Result.MessageType == WebSocketMessageType.Close ? 0 : lk_Result.Count;
		}

		public override async Task SendAsync(ArraySegment<byte> ak_Data, CancellationToken ak_Token)
		{
			await mk_Sending.WaitAsync(ak_Token).ConfigureAwait(false);
			try
			{
				await mk_Socket.SendAsync(ak_Data, WebSocketMessageType.Binary, true, ak_Token).ConfigureAwait(false);
			}
			finally
			{
				mk_Sending.Release();
			}
		}

		public override void Dispose()
		{
			if (mk_Socket.State == WebSocketState.Open)
				mk_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(1000);
			mk_Socket.Dispose();
		}
	}

	/// <summary>Makes hub connections of WebSockets.</summary>
	public class WebSocketConnectionFactory
	{
		private readonly TaskScheduler mk_Scheduler;
		private readonly UnbufferedArrayPool<byte> mk_Buffers;

		public WebSocketConnectionFactory(TaskScheduler ak_Scheduler, UnbufferedArrayPool<byte> ak_Buffers)
		{
			mk_Scheduler = ak_Scheduler;
			mk_Buffers = ak_Buffers;
		}

		public IHubConnection Create(WebSocket ak_WebSocket, ISecurityContext ak_SecurityContext) =>
			new WebSocketConnection(ak_WebSocket, mk_Scheduler, mk_Buffers) { Log = ak_SecurityContext.LogFactory.Create(nameof(WebSocketConnection)) };
	}

	/// <summary>Accepts TCP connections on the end point (an IPv6 one takes IPv4 too) and hands on those the security policy admits.</summary>
	public class TcpSocketServer<T> where T : IHubConnection
	{
		private readonly ILogger mk_Log;
		private readonly TcpSocketConnectionFactory mk_Connections;
		private readonly ISecurityPolicy<Socket> mk_Policy;
		private Socket mk_Listener;
		private CancellationTokenSource mk_Stop;

		public TcpSocketServer(ILoggerFactory ak_LoggerFactory, TcpSocketConnectionFactory ak_Connections, ISecurityPolicy<Socket> ak_Policy, IPEndPoint ak_EndPoint)
		{
			mk_Log = ak_LoggerFactory.Create(nameof(TcpSocketServer<T>));
			mk_Connections = ak_Connections;
			mk_Policy = ak_Policy;
			EndPoint = ak_EndPoint;
		}

		public IPEndPoint EndPoint { get; }

		public bool IsListening => mk_Listener != null;

		/// <summary>Listens, and calls the handler with each connection admitted and the context it was admitted with.</summary>
		public void Start(Func<T, ISecurityContext, Task> ak_OnConnection)
		{
			var lk_Listener = new Socket(EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			if (EndPoint.AddressFamily == AddressFamily.InterNetworkV6)
				lk_Listener.DualMode = true;
			lk_Listener.Bind(EndPoint);
			lk_Listener.Listen(16);
			mk_Stop = new CancellationTokenSource();
			mk_Listener = lk_Listener;
			mk_Log.Info("Listening on {0}.", EndPoint);
			_ = AcceptAllAsync(lk_Listener, ak_OnConnection, mk_Stop.Token);
		}

		public void Stop()
		{
			mk_Stop?.Cancel();
			mk_Listener?.Close();
			mk_Listener = null;
		}

		private async Task AcceptAllAsync(Socket ak_Listener, Func<T, ISecurityContext, Task> ak_OnConnection, CancellationToken ak_Stop)
		{
			while (!ak_Stop.IsCancellationRequested)
			{
				Socket lk_Socket;
				try
				{
					lk_Socket = await Task.Factory.FromAsync(ak_Listener.BeginAccept, ak_Listener.EndAccept, null).ConfigureAwait(false);
				}
				catch (Exception x) when (x is ObjectDisposedException || x is SocketException)
				{
					return; // stopped
				}
				_ = ServeAsync(lk_Socket, ak_OnConnection, ak_Stop);
			}
		}

		private async Task ServeAsync(Socket ak_Socket, Func<T, ISecurityContext, Task> ak_OnConnection, CancellationToken ak_Stop)
		{
			ISecurityContext lk_Context;
			try
			{
				lk_Context = await mk_Policy.AuthenticateAsync(ak_Socket, ak_Stop).ConfigureAwait(false);
			}
			catch (Exception x)
			{
				mk_Log.Warn(x, "Connection from {0} refused: {1}", ak_Socket.RemoteEndPoint, x.Message);
				ak_Socket.Close();
				return;
			}
			await ak_OnConnection((T)mk_Connections.Create(ak_Socket), lk_Context).ConfigureAwait(false);
		}
	}

	/// <summary>Serves the clients the server accepts, each with a processor of the factory.</summary>
	public sealed class Hub : IAsyncDisposable
	{
		private readonly TcpSocketServer<IHubConnection> mk_Server;
		private readonly IHubClientProcessorFactory<IHubClient> mk_Processors;
		private readonly HubClientFactory mk_Clients;
		private readonly List<IHubClientProcessor<IHubClient>> mk_Running = new List<IHubClientProcessor<IHubClient>>();
		private CancellationTokenSource mk_Stop;

		public Hub(TcpSocketServer<IHubConnection> ak_Server, IHubClientProcessorFactory<IHubClient> ak_Processors, HubClientFactory ak_Clients)
		{
			mk_Server = ak_Server;
			mk_Processors = ak_Processors;
			mk_Clients = ak_Clients;
		}

		/// <summary>Raised when a client's connection closed.</summary>
		public event Action<IHubClientProcessor<IHubClient>> ConnectionClosed;

		public bool IsRunning => mk_Server.IsListening;

		/// <summary>Starts listening; the clients are served from then on, until StopAsync.</summary>
		public Task StartAsync(CancellationToken ak_Token)
		{
			ak_Token.ThrowIfCancellationRequested();
			mk_Stop = new CancellationTokenSource();
			mk_Server.Start(ServeAsync);
			return Task.CompletedTask;
		}

		private async Task ServeAsync(IHubConnection ak_Connection, ISecurityContext ak_Context)
		{
			IHubClientProcessor<IHubClient> lk_Processor;
			try
			{
				lk_Processor = mk_Processors.Create(mk_Clients.Create(ak_Connection), ak_Context);
			}
			catch (Exception x)
			{
				ak_Connection.Log.Warn(x, "No processor for the connection: {0}", x.Message);
				ak_Connection.Dispose();
				return;
			}
			lock (mk_Running)
				mk_Running.Add(lk_Processor);
			try
			{
				await lk_Processor.RunAsync(mk_Stop.Token).ConfigureAwait(false);
			}
			finally
			{
				lock (mk_Running)
					mk_Running.Remove(lk_Processor);
				ConnectionClosed?.Invoke(lk_Processor);
			}
		}

		public Task StopAsync(CancellationToken ak_Token)
		{
			mk_Server.Stop();
			mk_Stop?.Cancel();
			lock (mk_Running)
				mk_Running.ToList().ForEach(p => p.Dispose());
			return Task.CompletedTask;
		}

		public ValueTask DisposeAsync() => new ValueTask(StopAsync(CancellationToken.None));

		public override string ToString() => $"hub on {mk_Server.EndPoint}";
	}
}
