using System;
using Newtonsoft.Json.Linq;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
	/// <summary>
	/// A command to the server: a JSON-RPC request whose method is the command's name and whose
	/// params are {"address": the address it goes to (null: the server), "data": its data}. The
	/// server's result goes to the command's result handler.
	/// </summary>
	public sealed class JsonRpcClientCommand : IClientCommand
	{
		private readonly Action<JToken> mk_OnResult;

		public JsonRpcClientCommand(string as_Name, JToken ak_Data, string as_Address = null, Action<JToken> ak_OnResult = null)
		{
			Name = as_Name;
			Data = ak_Data;
			Address = as_Address;
			mk_OnResult = ak_OnResult;
		}

		public string Name { get; }
		public int Version => 1;
		public JToken Data { get; }

		/// <summary>The address the command goes to when it is sent from the queue.</summary>
		public string Address { get; }

		public JObject ToParams(string as_Address) => new JObject { ["address"] = as_Address, ["data"] = Data };

		public void Complete(JToken ak_Result) => mk_OnResult?.Invoke(ak_Result);

		public void Dispose()
		{
		}
	}
}
