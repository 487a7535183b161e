/*
 * Builds a performance repository from the given database factory creator, counter helper and
 * database file path with NullLoggerFactory.Default, and calls Init before returning it, so
 * callers receive an already initialized instance.
 */
using Microsoft;
using Dralevio.Framework.IoC;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Framework.Diagnostic;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client
{
	public static class TestFacade
	{
		public static IPerformanceRepository CreatePerformanceRepository(IDbFactoryCreator dbFactoryCreator, IPerformanceCounterHelper counterHelper, string dbFile)
		{
			Requires.NotNull(dbFactoryCreator, nameof(dbFactoryCreator));
			Requires.NotNull(counterHelper, nameof(counterHelper));

			var result = new PerformanceRepository(dbFactoryCreator, counterHelper, dbFile, NullLoggerFactory.Default);
			result.Init();

			return result;
		}
	}
}
