using System;
using System.Collections.Generic;

namespace Dralevio.Collections.SpecializedT
{
	/// <summary>A value kept on the blackboard.</summary>
	[Serializable]
	public struct r_Expirable
	{
		public r_Expirable(object ak_Value)
		{
			Value = ak_Value;
		}

		public object Value { get; }
	}

	/// <summary>What happened to a blackboard item. Each write is a batch of its own, so it also carries EndOfBatch.</summary>
	[Flags]
	public enum e_BlackboardChangeType
	{
		ValueInsert = 1,
		ValueUpdate = 2,
		ValueDelete = 4,
		EndOfBatch = 8,
		Added = ValueInsert,
		Changed = ValueUpdate,
		Removed = ValueDelete,
		Modify = ValueInsert | ValueUpdate | ValueDelete,
		All = Modify | EndOfBatch
	}

	/// <summary>
	/// Called after a change below the path a handler was added for: the id and prefix of that
	/// part, the change, the key below the prefix, and the old and new item (null when there is none).
	/// </summary>
	public delegate void BlackboardChangeHandler(int ai_BlackboardId, string as_Prefix, e_BlackboardChangeType ae_Change, string as_Key, r_Expirable? ar_OldValue, r_Expirable? ar_NewValue);

	/// <summary>
	/// The part of the blackboard below one prefix (e.g. k_ClassPath&lt;StC&gt;.FP, or a full name
	/// for one item). Keys are relative to the prefix; a null key is the prefix's own item. Patterns
	/// are regular expressions that a key below the prefix matches. Enumerates its items.
	/// </summary>
	public interface IBlackboard : IEnumerable<KeyValuePair<string, r_Expirable>>, IDisposable
	{
		/// <summary>The number of this part, the same for the same prefix.</summary>
		int Id { get; }

		string GetPrefix();

		/// <summary>The version of the server's values last applied to this part; null if none is.</summary>
		long? AppliedVersion { get; set; }

		/// <summary>Forgets the applied version, so the server's values are applied again.</summary>
		void RemoveAppliedVersion();

		r_Expirable? GetN(string as_Key);
		bool TryGet<T>(string as_Key, out T ak_Value, out DateTime ar_UpdatedUtc);
		bool TryGetValue<T>(string as_Key, out T ak_Value);

		/// <summary>Sets the value; an item that expires keeps its expiry.</summary>
		void SetValue(string as_Key, object ak_Value);

		/// <summary>Sets the value to expire after the time given; true if it was new or differed.</summary>
		bool Set(string as_Key, object ak_Value, TimeSpan ar_ExpiresIn);

		bool Remove(string as_Key);
		IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_Pattern);
		int RemoveAll(string as_Pattern);
	}

	/// <summary>
	/// The blackboard: values by path (a class path, see k_ClassPath), each with the time it was
	/// last set and an optional expiry; expired items read as missing. CtS paths hold what the
	/// client sends to the server, StC what the server sends, Local what stays here.
	/// </summary>
	public interface IBlackboardManager
	{
		/// <summary>The part below the prefix; dispose it after use.</summary>
		IBlackboard Get(string as_Prefix);

		bool TryGetItem(string as_Path, out r_Expirable ar_Item);
		bool TryGetItem<T>(string as_Path, out T ak_Value, out DateTime ar_UpdatedUtc);
		bool TryGetValue<T>(string as_Path, out T ak_Value);

		/// <summary>Sets the value; an item that expires keeps its expiry.</summary>
		void SetValue(string as_Path, object ak_Value);
		void SetItem(string as_Path, object ak_Value, TimeSpan ar_ExpiresIn);

		/// <summary>Sets the value only if it differs from the stored one; true if it did.</summary>
		bool CmpNSetValue(string as_Path, object ak_Value);

		bool RemoveItem(string as_Path);

		/// <summary>Removes the items whose path matches the pattern (a regular expression); returns how many.</summary>
		int RemoveAllItems(string as_Pattern);

		/// <summary>Calls the handler after each change of the item at the path, or below it when the path ends with '.'.</summary>
		void AddChangeHandler(string as_Path, e_BlackboardChangeType ae_Changes, BlackboardChangeHandler ak_Handler);
		void RemoveChangeHandler(BlackboardChangeHandler ak_Handler);
	}
}
