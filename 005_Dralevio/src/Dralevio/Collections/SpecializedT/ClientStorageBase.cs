using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dralevio.Collections.SpecializedT
{
	/// <summary>
	/// A queue of items waiting to be sent, holding at most maxCapacity items (the oldest are
	/// dropped). OnChanged is called after each change.
	/// </summary>
	public class ClientStorageBase<T>
	{
		protected readonly Queue<T> list = new Queue<T>();
		private readonly int mi_MaxCapacity;

		public ClientStorageBase(int maxCapacity)
		{
			mi_MaxCapacity = maxCapacity;
		}

		public bool IsEmpty
		{
			get
			{
				lock (list)
					return list.Count == 0;
			}
		}

		public Task Enqueue(T ak_Item)
		{
			lock (list)
			{
				list.Enqueue(ak_Item);
				while (list.Count > mi_MaxCapacity)
					list.Dequeue();
			}
			OnChanged();
			return Task.CompletedTask;
		}

		public virtual void OnChanged()
		{
		}
	}
}
