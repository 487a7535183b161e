using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Threading
{
	/// <summary>
	/// Runs queued actions one after another on its own thread. Queue returns at once (an
	/// exception of the action is logged); QueueWait returns when the action has run and throws
	/// its exception.
	/// </summary>
	public sealed class TaskLoop : IDisposable
	{
		private static readonly ILogger Log = LoggerFactory.Default.Create(typeof(TaskLoop));
		private readonly BlockingCollection<Action> mk_Queue = new BlockingCollection<Action>();

		public TaskLoop()
		{
			new Thread(Run) { IsBackground = true, Name = nameof(TaskLoop) }.Start();
		}

		public void Queue(Action ak_Action)
		{
			mk_Queue.Add(() =>
			{
				try { ak_Action(); }
				catch (Exception x) { Log.Error(x, "Queued action failed: {0}", x.Message); }
			});
		}

		public void QueueWait(Action ak_Action)
		{
			var lk_Done = new TaskCompletionSource<bool>();
			mk_Queue.Add(() =>
			{
				try { ak_Action(); lk_Done.SetResult(true); }
				catch (Exception x) { lk_Done.SetException(x); }
			});
			lk_Done.Task.GetAwaiter().GetResult();
		}

		public void Dispose() => mk_Queue.CompleteAdding();

		private void Run()
		{
			foreach (Action lk_Action in mk_Queue.GetConsumingEnumerable())
				lk_Action();
		}
	}
}
