using System;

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

	/// <summary>The part of the blackboard below one path.</summary>
	public interface IBlackboard : IDisposable
	{
		/// <summary>The item at the path below this part (null: the part's own item); null if there is none.</summary>
		r_Expirable? GetN(string as_Path);
		void SetValue(string as_Path, object ak_Value);
	}

	/// <summary>
	/// The blackboard: values by path, each with the time it was last changed and an expiry.
	/// </summary>
	public interface IBlackboardManager
	{
		bool TryGetItem(string as_Path, out r_Expirable ar_Item);
		bool TryGetItem<T>(string as_Path, out T ak_Value, out DateTime ar_UpdatedUtc);
		bool TryGetValue<T>(string as_Path, out T ak_Value);
		void SetValue(string as_Path, object ak_Value);
		void SetItem(string as_Path, object ak_Value, TimeSpan ar_ExpiresIn);
	}
}
