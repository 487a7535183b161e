using System;

namespace Dralevio.Common
{
	/// <summary>Event data carrying one value.</summary>
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T ak_Value)
		{
			Value = ak_Value;
		}

		public T Value { get; }
	}

	/// <summary>Event data carrying two values.</summary>
	public class EventArgs<T1, T2> : EventArgs
	{
		public EventArgs(T1 ak_Value1, T2 ak_Value2)
		{
			Value1 = ak_Value1;
			Value2 = ak_Value2;
		}

		public T1 Value1 { get; }
		public T2 Value2 { get; }
	}

	/// <summary>Event data carrying three values.</summary>
	public class EventArgs<T1, T2, T3> : EventArgs<T1, T2>
	{
		public EventArgs(T1 ak_Value1, T2 ak_Value2, T3 ak_Value3) : base(ak_Value1, ak_Value2)
		{
			Value3 = ak_Value3;
		}

		public T3 Value3 { get; }
	}
}
