using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
	/// <summary>
	/// One end of a JSON-RPC 2.0 conversation over a WebSocket, one text message per JSON object:
	/// requests {"jsonrpc":"2.0","id":n,"method":m,"params":p} both ways, answered by
	/// {"jsonrpc":"2.0","id":n,"result":r} or {…,"error":{"code":c,"message":t}}. The handler
	/// answers the other end's requests; it runs on the receiving loop until its first await.
	/// </summary>
	public sealed class JsonRpcPeer : IDisposable
	{
		/// <summary>The error code of a request whose method the handler does not know.</summary>
		public const int MethodNotFound = -32601;

		// Strings stay as sent (a job's arguments are strings, also those that look like dates).
		private static readonly JsonSerializerSettings mk_ReceiveSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
		private readonly WebSocket mk_Socket;
		private readonly Func<string, JToken, Task<JToken>> mk_Handler;
		private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken>> mk_Pending = new ConcurrentDictionary<long, TaskCompletionSource<JToken>>();
		private readonly SemaphoreSlim mk_SendLock = new SemaphoreSlim(1, 1);
		private long ml_NextId;

		public JsonRpcPeer(WebSocket ak_Socket, Func<string, JToken, Task<JToken>> ak_Handler)
		{
			mk_Socket = ak_Socket ?? throw new ArgumentNullException(nameof(ak_Socket));
			mk_Handler = ak_Handler ?? throw new ArgumentNullException(nameof(ak_Handler));
			Completion = Task.Run(ReceiveAllAsync);
		}

		/// <summary>Completes when the other end closed the conversation or it broke.</summary>
		public Task Completion { get; }

		/// <summary>Sends a request and completes with its result; fails with JsonRpcException on an error answer.</summary>
		public async Task<JToken> RequestAsync(string as_Method, JToken ak_Params)
		{
			long ll_Id = Interlocked.Increment(ref ml_NextId);
			var lk_Answer = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
			mk_Pending[ll_Id] = lk_Answer;
			try
			{
				await SendAsync(new JObject { ["jsonrpc"] = "2.0", ["id"] = ll_Id, ["method"] = as_Method, ["params"] = ak_Params }).ConfigureAwait(false);
				if (Completion.IsCompleted)
					throw new IOException("The connection is closed.");
				return await lk_Answer.Task.ConfigureAwait(false);
			}
			finally
			{
				mk_Pending.TryRemove(ll_Id, out _);
			}
		}

		public async Task CloseAsync()
		{
			try
			{
				if (mk_Socket.State == WebSocketState.Open)
					await mk_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
			}
			catch (Exception)
			{
				// closed already
			}
		}

		public void Dispose()
		{
			mk_Socket.Dispose();
		}

		private async Task SendAsync(JObject ak_Message)
		{
			byte[] lk_Bytes = Encoding.UTF8.GetBytes(ak_Message.ToString(Formatting.None));
			await mk_SendLock.WaitAsync().ConfigureAwait(false);
			try
			{
				await mk_Socket.SendAsync(new ArraySegment<byte>(lk_Bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
			}
			finally
			{
				mk_SendLock.Release();
			}
		}

		private async Task ReceiveAllAsync()
		{
			try
			{
				var lk_Buffer = new byte[16384];
				var lk_Message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult lk_Part = await mk_Socket.ReceiveAsync(new ArraySegment<byte>(lk_Buffer), CancellationToken.None).ConfigureAwait(false);
					if (lk_Part.MessageType == WebSocketMessageType.Close)
						break;
					lk_Message.Write(lk_Buffer, 0, lk_Part.Count);
					if (!lk_Part.EndOfMessage)
						continue;
					Receive(JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(lk_Message.GetBuffer(), 0, (int)lk_Message.Length), mk_ReceiveSettings));
					lk_Message.SetLength(0);
				}
			}
			finally
			{
				foreach (TaskCompletionSource<JToken> lk_Waiting in mk_Pending.Values)
					lk_Waiting.TrySetException(new IOException("The connection closed before the answer came."));
			}
		}

		private void Receive(JObject ak_Message)
		{
			JToken lk_Id = ak_Message["id"];
			var ls_Method = (string)ak_Message["method"];
			if (ls_Method != null)
			{
				_ = AnswerAsync(lk_Id, ls_Method, ak_Message["params"]);
				return;
			}
			if (lk_Id == null || !mk_Pending.TryGetValue((long)lk_Id, out TaskCompletionSource<JToken> lk_Waiting))
				return;
			if (ak_Message["error"] is JObject lk_Error)
				lk_Waiting.TrySetException(new JsonRpcException((int?)lk_Error["code"] ?? 0, (string)lk_Error["message"]));
			else
				lk_Waiting.TrySetResult(ak_Message["result"]);
		}

		private async Task AnswerAsync(JToken ak_Id, string as_Method, JToken ak_Params)
		{
			var lk_Answer = new JObject { ["jsonrpc"] = "2.0", ["id"] = ak_Id };
			try
			{
				lk_Answer["result"] = await mk_Handler(as_Method, ak_Params).ConfigureAwait(false) ?? JValue.CreateNull();
			}
			catch (Exception x)
			{
				lk_Answer["error"] = new JObject { ["code"] = (x as JsonRpcException)?.Code ?? -32000, ["message"] = x.Message };
			}
			if (ak_Id == null)
				return;
			try
			{
				await SendAsync(lk_Answer).ConfigureAwait(false);
			}
			catch (Exception)
			{
				// the connection broke; the other end will not wait for the answer
			}
		}
	}

	/// <summary>An error answer of JSON-RPC: its code and message.</summary>
	public sealed class JsonRpcException : Exception
	{
		public JsonRpcException(int ai_Code, string as_Message)
			: base(as_Message)
		{
			Code = ai_Code;
		}

		public int Code { get; }
	}
}
