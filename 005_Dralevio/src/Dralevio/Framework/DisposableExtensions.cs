using System;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework
{
	public static class DisposableExtensions
	{
		/// <summary>
		/// Disposes the object if it is disposable; an exception from its Dispose is logged (to the
		/// given logger, else to this class's) and not thrown on.
		/// </summary>
		public static void SafeDispose(this object ak_Object, ILogger ak_Logger = null)
		{
			try
			{
				(ak_Object as IDisposable)?.Dispose();
			}
			catch (Exception x)
			{
				(ak_Logger ?? Log).Warn(x, "Disposing {0} failed: {1}", ak_Object.GetType().Name, x.Message);
			}
		}

		private static readonly ILogger Log = LoggerFactory.Default.Create(typeof(DisposableExtensions));
	}
}
