using System;
using System.Collections.Generic;

namespace Dralevio.Framework.Storage
{
	/// <summary>
	/// Values by key that are kept for a lifetime from when they were set (with sliding expiration,
	/// from when they were last read); an expired value is no longer found.
	/// </summary>
	public sealed class ExpirableDataStorage<TKey, TValue>
	{
		private readonly Dictionary<TKey, KeyValuePair<DateTime, TValue>> mk_Items = new Dictionary<TKey, KeyValuePair<DateTime, TValue>>();
		private readonly TimeSpan mk_Lifetime;
		private readonly bool mb_Sliding;

		public ExpirableDataStorage(TimeSpan ak_Lifetime, bool ab_SlidingExpiration)
		{
			mk_Lifetime = ak_Lifetime;
			mb_Sliding = ab_SlidingExpiration;
		}

		public void Set(TKey ak_Key, TValue ak_Value)
		{
			lock (mk_Items)
				mk_Items[ak_Key] = new KeyValuePair<DateTime, TValue>(DateTime.UtcNow + mk_Lifetime, ak_Value);
		}

		public bool TryGetValue(TKey ak_Key, out TValue ak_Value)
		{
			lock (mk_Items)
			{
				ak_Value = default;
				if (!mk_Items.TryGetValue(ak_Key, out var lk_Item))
					return false;
				if (lk_Item.Key <= DateTime.UtcNow)
				{
					mk_Items.Remove(ak_Key);
					return false;
				}
				if (mb_Sliding)
					mk_Items[ak_Key] = new KeyValuePair<DateTime, TValue>(DateTime.UtcNow + mk_Lifetime, lk_Item.Value);
				ak_Value = lk_Item.Value;
				return true;
			}
		}
	}
}
