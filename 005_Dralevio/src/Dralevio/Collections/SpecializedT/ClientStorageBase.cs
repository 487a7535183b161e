using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dralevio.Collections.SpecializedT
{
	/// <summary>
	/// A queue of items waiting to be sent, holding at most maxCapacity items (the oldest are
	/// dropped); the sender peeks at the oldest and removes it once sent. OnChanged is called
	/// after each change.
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

		/// <summary>The oldest item, left in the queue; false if there is none.</summary>
		public bool TryPeek(out T ak_Item)
		{
			lock (list)
			{
				ak_Item = list.Count == 0 ? default(T) : list.Peek();
				return list.Count != 0;
			}
		}

		/// <summary>Takes the oldest item out once it is handled, if it is still the oldest.</summary>
		public void Remove(T ak_Item)
		{
			lock (list)
			{
				if (list.Count == 0 || !EqualityComparer<T>.Default.Equals(list.Peek(), ak_Item))
					return;
				list.Dequeue();
			}
			OnChanged();
		}

		public virtual void OnChanged()
		{
		}
	}
}
