using System;
using System.Collections.Generic;

namespace Dralevio.Common
{
	/// <summary>
	/// Named events between parts that do not know each other: handlers are added and removed by
	/// event name, and whoever raises the name reaches them all.
	/// </summary>
	public interface IEventBroker
	{
		void AddHandler(string as_EventName, EventHandler ak_Handler);
		void RemoveHandler(string as_EventName, EventHandler ak_Handler);
		void Raise(string as_EventName, object ak_Sender, EventArgs ak_Args);
	}

	public sealed class k_EventBroker : IEventBroker
	{
		private readonly Dictionary<string, EventHandler> mk_Handlers = new Dictionary<string, EventHandler>(StringComparer.Ordinal);

		public void AddHandler(string as_EventName, EventHandler ak_Handler)
		{
			lock (mk_Handlers)
			{
				mk_Handlers.TryGetValue(as_EventName, out EventHandler lk_Handlers);
				mk_Handlers[as_EventName] = lk_Handlers + ak_Handler;
			}
		}

		public void RemoveHandler(string as_EventName, EventHandler ak_Handler)
		{
			lock (mk_Handlers)
			{
				if (mk_Handlers.TryGetValue(as_EventName, out EventHandler lk_Handlers))
					mk_Handlers[as_EventName] = lk_Handlers - ak_Handler;
			}
		}

		public void Raise(string as_EventName, object ak_Sender, EventArgs ak_Args)
		{
			EventHandler lk_Handlers;
			lock (mk_Handlers)
				mk_Handlers.TryGetValue(as_EventName, out lk_Handlers);
			lk_Handlers?.Invoke(ak_Sender, ak_Args);
		}
	}
}
