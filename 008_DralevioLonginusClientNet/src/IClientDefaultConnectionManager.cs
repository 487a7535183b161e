using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>The connection to the server the client is registered with: started and stopped as a whole.</summary>
	public interface IClientDefaultConnectionManager
	{
		bool IsRunning { get; }
		Task Start();
		Task Stop();
	}

	/// <summary>A job the server sent: its name, index, arguments and the address its results go to.</summary>
	public class NewJobArgs : EventArgs
	{
		public NewJobArgs(string as_Name, string as_JobIdx, IDictionary<string, string> ak_Arguments, string as_SenderAddress)
		{
			Name = as_Name;
			JobIdx = as_JobIdx;
			Arguments = ak_Arguments;
			SenderAddress = as_SenderAddress;
		}

		public string Name { get; }
		public string JobIdx { get; }
		public IDictionary<string, string> Arguments { get; }
		public string SenderAddress { get; }
	}
}
