using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;
using Newtonsoft.Json.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets
{
	/// <summary>
	/// The connection to the server the client is registered with: a WebSocket to
	/// ws://host:port/ carrying JSON-RPC 2.0 (JsonRpcPeer). Once connected it logs in ("Login"
	/// with the machine's GUID and registration token), then sends the session events and the
	/// queued commands, oldest first, and takes the server's jobs ("Job" with idx, name,
	/// arguments and senderAddress): each is created through the job creators, handed to the job
	/// manager and run in turn (the suspender may hold the next one back); its result, and each
	/// later change of its state, is queued as a JobResult command to its sender. A broken
	/// connection is made again after 2 s, then twice as long each time up to a minute.
	/// </summary>
	public sealed class WsClient : IClient, IClientCommandSender, IDisposable
	{
		/// <summary>The error code of a job the client cannot take: unknown name, index in use.</summary>
		public const int JobRejected = -32602;

		private static readonly TimeSpan ms_FirstRetry = TimeSpan.FromSeconds(2);
		private static readonly TimeSpan ms_LastRetry = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan ms_ConnectTimeout = TimeSpan.FromSeconds(15);

		private readonly ILogger mk_Logger;
		private readonly IClientRegistration mk_Registration;
		private readonly IServerConnectionData mk_Server;
		private readonly IProxyClientJobCreator mk_JobCreator;
		private readonly IClientJobManager mk_JobManager;
		private readonly IMaintenanceScreenJobController mk_MaintenanceScreen;
		private readonly ClientStorageBase<IClientCommand> mk_CommandStorage;
		private readonly SessionEventStorage mk_EventStorage;
		private readonly JobSuspender mk_Suspender = new JobSuspender();
		private readonly ConcurrentQueue<IClientJob> mk_Jobs = new ConcurrentQueue<IClientJob>();
		private readonly SemaphoreSlim mk_JobArrived = new SemaphoreSlim(0);
		private readonly object mk_Lock = new object();
		private CancellationTokenSource mk_Stop;
		private Task mk_Running;
		private JsonRpcPeer mk_Peer;
		private bool mb_JobsLoaded;
		private int mi_MaintenanceJobs;

		/// <summary>The locator and the plain job creator (the proxy is the same) are not needed.</summary>
		public WsClient(ILoggerFactory ak_LoggerFactory, IServiceLocator ak_Locator, IClientRegistration ak_Registration, IProxyClientJobCreator ak_JobCreator,
			IClientJobCreator ak_PlainJobCreator, IClientJobManager ak_JobManager, IMaintenanceScreenJobController ak_MaintenanceScreen,
			ClientStorageBase<IClientCommand> ak_CommandStorage, SessionEventStorage ak_EventStorage, IClientCommandFactory ak_CommandFactory)
		{
			mk_Logger = Requires.NotNull(ak_LoggerFactory, nameof(ak_LoggerFactory)).Create(typeof(WsClient));
			mk_Registration = Requires.NotNull(ak_Registration, nameof(ak_Registration));
			mk_Server = (IServerConnectionData)ak_Registration;
			mk_JobCreator = Requires.NotNull(ak_JobCreator, nameof(ak_JobCreator));
			mk_JobManager = Requires.NotNull(ak_JobManager, nameof(ak_JobManager));
			mk_MaintenanceScreen = Requires.NotNull(ak_MaintenanceScreen, nameof(ak_MaintenanceScreen));
			mk_CommandStorage = Requires.NotNull(ak_CommandStorage, nameof(ak_CommandStorage));
			mk_EventStorage = Requires.NotNull(ak_EventStorage, nameof(ak_EventStorage));
			CommandFactory = Requires.NotNull(ak_CommandFactory, nameof(ak_CommandFactory));
		}

		public event Action<IClient, IClientRegistration> Connected;
		public event EventHandler<NewJobArgs> NewJobReceived;

		public IClientCommandFactory CommandFactory { get; }

		/// <summary>The objects kept for the current connection.</summary>
		public IClientConnectionContext Context { get; private set; } = new k_ClientConnectionContext();

		public bool IsRunning
		{
			get
			{
				lock (mk_Lock)
					return mk_Running != null;
			}
		}

		/// <summary>
		/// Starts connecting (while the client is registered) and running jobs; the first start
		/// also loads the job file, unless the job manager holds jobs already, and runs the
		/// loaded jobs that start after a load; the others report their state changes from then on.
		/// </summary>
		public Task Start()
		{
			lock (mk_Lock)
			{
				if (mk_Running != null)
					return Task.CompletedTask;
				mk_Stop = new CancellationTokenSource();
				CancellationToken lk_Stop = mk_Stop.Token;
				StartLoadedJobs();
				mk_Running = Task.WhenAll(Task.Run(() => ConnectAllAsync(lk_Stop)), Task.Run(() => RunJobsAsync(lk_Stop)));
			}
			return Task.CompletedTask;
		}

		public async Task Stop()
		{
			Task lk_Running;
			lock (mk_Lock)
			{
				if (mk_Running == null)
					return;
				mk_Stop.Cancel();
				lk_Running = mk_Running;
				mk_Running = null;
			}
			try
			{
				await lk_Running.ConfigureAwait(false);
			}
			catch (Exception x) when (!(x is OperationCanceledException))
			{
				mk_Logger.Warn(x, "The connection stopped with an error: {0}", x.Message);
			}
			catch (OperationCanceledException)
			{
			}
			mk_Logger.Info("Stopped the connection to the server.");
		}

		public void Dispose()
		{
			Stop().GetAwaiter().GetResult();
		}

		/// <summary>Sends the command to the address (null: the server) and hands the server's result to it.</summary>
		public async Task SendCommandAsync(IClientCommand ak_Command, string as_SenderAddress)
		{
			var lk_Command = (JsonRpcClientCommand)ak_Command;
			JsonRpcPeer lk_Peer = mk_Peer;
			if (lk_Peer == null)
				throw new k_ClientCommandException(ak_Command.Name, -1, "Not connected to the server.", true, null);
			JToken lk_Result;
			try
			{
				lk_Result = await lk_Peer.RequestAsync(lk_Command.Name, lk_Command.ToParams(as_SenderAddress)).ConfigureAwait(false);
			}
			catch (JsonRpcException x)
			{
				throw new k_ServerCommandException(ak_Command.Name, x.Code, x.Message, null, false, null);
			}
			catch (Exception x)
			{
				throw new k_ClientCommandException(ak_Command.Name, -1, x.Message, true, x);
			}
			lk_Command.Complete(lk_Result);
		}

		/// <summary>Sends one request over a connection of its own to the server at host:port and returns its result.</summary>
		internal async Task<JToken> RequestOnceAsync(string as_Host, int ai_Port, string as_Method, JToken ak_Params)
		{
			Func<string, JToken, Task<JToken>> lk_NoRequests = (ls_Method, lk_Params) => throw new JsonRpcException(JsonRpcPeer.MethodNotFound, "No requests on this connection.");
			using (JsonRpcPeer lk_Peer = await ConnectAsync(as_Host, ai_Port, lk_NoRequests, CancellationToken.None).ConfigureAwait(false))
			{
				try
				{
					return await lk_Peer.RequestAsync(as_Method, ak_Params).ConfigureAwait(false);
				}
				finally
				{
					await lk_Peer.CloseAsync().ConfigureAwait(false);
				}
			}
		}

		private async Task<JsonRpcPeer> ConnectAsync(string as_Host, int ai_Port, Func<string, JToken, Task<JToken>> ak_Handler, CancellationToken ak_Stop)
		{
			var lk_Socket = new ClientWebSocket();
			try
			{
				using (var lk_Timeout = CancellationTokenSource.CreateLinkedTokenSource(ak_Stop))
				{
					lk_Timeout.CancelAfter(ms_ConnectTimeout);
					await lk_Socket.ConnectAsync(new UriBuilder("ws", as_Host, ai_Port).Uri, lk_Timeout.Token).ConfigureAwait(false);
				}
			}
			catch (Exception)
			{
				lk_Socket.Dispose();
				throw;
			}
			return new JsonRpcPeer(lk_Socket, ak_Handler);
		}

		private async Task ConnectAllAsync(CancellationToken ak_Stop)
		{
			TimeSpan lr_Retry = ms_FirstRetry;
			while (!ak_Stop.IsCancellationRequested)
			{
				if (!mk_Registration.IsRegistered)
				{
					await Task.Delay(TimeSpan.FromSeconds(1), ak_Stop).ConfigureAwait(false);
					continue;
				}
				string ls_Host = mk_Server.HostOrIpAddress;
				int li_Port = mk_Server.Port;
				try
				{
					using (JsonRpcPeer lk_Peer = await ConnectAsync(ls_Host, li_Port, OnServerRequestAsync, ak_Stop).ConfigureAwait(false))
					{
						var lk_Login = new JObject { ["guid"] = mk_Server.MachineGuid?.ToString(), ["registrationToken"] = Convert.ToBase64String(mk_Server.RegistrationToken) };
						Context = new k_ClientConnectionContext();
						mk_Peer = lk_Peer; // the server may send jobs as soon as it took the login
						try
						{
							JToken lk_Machine = await lk_Peer.RequestAsync("Login", lk_Login).ConfigureAwait(false);
							lr_Retry = ms_FirstRetry;
							mk_Logger.Info("Connected to the server {0}:{1} as machine {2}.", ls_Host, li_Port, (string)lk_Machine?["machineId"]);
							Connected?.Invoke(this, mk_Registration);
							await SendQueuedAsync(lk_Peer, ak_Stop).ConfigureAwait(false);
						}
						finally
						{
							mk_Peer = null;
							await lk_Peer.CloseAsync().ConfigureAwait(false);
						}
						mk_Logger.Info("The connection to the server {0}:{1} ended.", ls_Host, li_Port);
					}
				}
				catch (Exception x) when (!ak_Stop.IsCancellationRequested)
				{
					mk_Logger.Warn("Connection to the server {0}:{1} failed: {2}; next try in {3} s.", ls_Host, li_Port, x.Message, lr_Retry.TotalSeconds);
				}
				await Task.Delay(lr_Retry, ak_Stop).ConfigureAwait(false);
				lr_Retry = TimeSpan.FromTicks(Math.Min(lr_Retry.Ticks * 2, ms_LastRetry.Ticks));
			}
		}

		/// <summary>Sends the session events, then the queued commands, while the connection lasts.</summary>
		private async Task SendQueuedAsync(JsonRpcPeer ak_Peer, CancellationToken ak_Stop)
		{
			while (!ak_Stop.IsCancellationRequested && !ak_Peer.Completion.IsCompleted)
			{
				if (mk_EventStorage.TryPeek(out k_SessionEventInfo lk_Event))
				{
					var lk_Data = new JObject { ["createdUtc"] = lk_Event.CreatedUtc, ["source"] = lk_Event.Source, ["event"] = lk_Event.ActivityEvent.ToString() };
					await SendQueuedAsync(new JsonRpcClientCommand("SessionEvent", lk_Data)).ConfigureAwait(false);
					mk_EventStorage.Remove(lk_Event);
				}
				else if (mk_CommandStorage.TryPeek(out IClientCommand lk_Command))
				{
					await SendQueuedAsync(lk_Command).ConfigureAwait(false);
					mk_CommandStorage.Remove(lk_Command);
					lk_Command.Dispose();
				}
				else
					await Task.WhenAny(ak_Peer.Completion, Task.Delay(100, ak_Stop)).ConfigureAwait(false);
			}
		}

		/// <summary>A command the server refuses is dropped; one the connection did not carry stays queued.</summary>
		private async Task SendQueuedAsync(IClientCommand ak_Command)
		{
			try
			{
				await SendCommandAsync(ak_Command, (ak_Command as JsonRpcClientCommand)?.Address).ConfigureAwait(false);
			}
			catch (k_ServerCommandException x)
			{
				mk_Logger.Warn("The server refused the command {0}: {1}", ak_Command.Name, x.Message);
			}
		}

		private Task<JToken> OnServerRequestAsync(string as_Method, JToken ak_Params)
		{
			if (as_Method != "Job")
				throw new JsonRpcException(JsonRpcPeer.MethodNotFound, "The client has no method '" + as_Method + "'.");

			var ls_Name = (string)ak_Params["name"];
			var ls_Idx = (string)ak_Params["idx"];
			var ls_Sender = (string)ak_Params["senderAddress"];
			var lk_Arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (JProperty lk_Argument in (ak_Params["arguments"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
				lk_Arguments[lk_Argument.Name] = (string)lk_Argument.Value;
			mk_Logger.Info("Job {0} '{1}' received.", ls_Idx, ls_Name);
			NewJobReceived?.Invoke(this, new NewJobArgs(ls_Name, ls_Idx, lk_Arguments, ls_Sender));

			IClientJob lk_Job = mk_JobCreator.IsSupported(ls_Name) ? mk_JobCreator.Create(ls_Name) : null;
			if (lk_Job == null)
				throw new JsonRpcException(JobRejected, "The client has no job '" + ls_Name + "'.");
			lk_Job.JobIdx = ls_Idx;
			lk_Job.Arguments = lk_Arguments;
			lk_Job.SenderAddress = ls_Sender;
			lk_Job.Connection = this;
			if (!mk_JobManager.TryAddJob(lk_Job))
				throw new JsonRpcException(JobRejected, "The client holds a job with index " + ls_Idx + " already.");
			mk_Jobs.Enqueue(lk_Job);
			mk_JobArrived.Release();
			return Task.FromResult<JToken>(new JObject { ["accepted"] = true });
		}

		private void StartLoadedJobs()
		{
			if (mb_JobsLoaded)
				return;
			mb_JobsLoaded = true;
			if (!mk_JobManager.GetJobs().Any())
				mk_JobManager.LoadJobs();
			foreach (IClientJob lk_Job in mk_JobManager.GetJobs())
			{
				lk_Job.Connection = lk_Job.Connection ?? this;
				if (lk_Job is k_PersistentClientJobBase lk_Persistent && lk_Persistent.IsStartedAfterLoad)
				{
					mk_Jobs.Enqueue(lk_Job);
					mk_JobArrived.Release();
				}
				else
					lk_Job.StateChangedEvent += ReportResult;
			}
		}

		/// <summary>Starts the jobs in the order they came, each once the suspender lets it; a job's run may go on beside the next.</summary>
		private async Task RunJobsAsync(CancellationToken ak_Stop)
		{
			while (true)
			{
				await mk_JobArrived.WaitAsync(ak_Stop).ConfigureAwait(false);
				while (mk_Suspender.IsNextJobSuspended)
					await Task.Delay(200, ak_Stop).ConfigureAwait(false);
				mk_Jobs.TryDequeue(out IClientJob lk_Job);
				_ = RunJobAsync(lk_Job);
			}
		}

		private async Task RunJobAsync(IClientJob ak_Job)
		{
			bool lb_MaintenanceScreen = (ak_Job as k_ClientJobBase)?.IsMaintenanceScreenRequired == true;
			if (lb_MaintenanceScreen)
			{
				Interlocked.Increment(ref mi_MaintenanceJobs);
				mk_MaintenanceScreen.JobSequenceDetected();
			}
			try
			{
				await ak_Job.Command(mk_Suspender, e_JobCommands.Run).ConfigureAwait(false);
			}
			catch (Exception x)
			{
				mk_Logger.Warn(x, "Job {0} '{1}' failed: {2}", ak_Job.JobIdx, ak_Job.Name, x.Message);
			}
			if (lb_MaintenanceScreen)
			{
				if (ak_Job.Result != default(e_JobResult))
					mk_MaintenanceScreen.JobSequenceFailed();
				bool lb_More = Interlocked.Decrement(ref mi_MaintenanceJobs) > 0 || mk_Jobs.Any(j => (j as k_ClientJobBase)?.IsMaintenanceScreenRequired == true);
				mk_MaintenanceScreen.UpdateStopConditionsOrDeactivate(lb_More, false);
			}
			mk_Logger.Info("Job {0} '{1}' ran: {2} {3}", ak_Job.JobIdx, ak_Job.Name, ak_Job.State, ak_Job.ErrorMessage);
			ReportResult(ak_Job, EventArgs.Empty);
			ak_Job.StateChangedEvent += ReportResult;
		}

		private void ReportResult(object ak_Job, EventArgs ak_Args)
		{
			mk_CommandStorage.Enqueue(CommandFactory.JobResultClientCommand((IClientJob)ak_Job));
		}
	}
}
