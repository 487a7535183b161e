namespace Dralevio.Framework.Buffers
{
	/// <summary>The buffers of the relay's connections: a pool that keeps none (declared; the relay is not written yet).</summary>
	public sealed class UnbufferedArrayPool<T>
	{
	}
}
