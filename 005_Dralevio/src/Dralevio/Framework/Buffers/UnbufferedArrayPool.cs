namespace Dralevio.Framework.Buffers
{
	/// <summary>The buffers of the relay's connections: a pool that keeps none, each rent is a new array.</summary>
	public sealed class UnbufferedArrayPool<T>
	{
		public T[] Rent(int ai_MinimumLength) => new T[ai_MinimumLength];

		public void Return(T[] ak_Array)
		{
		}
	}
}
