/*
 * Typed helpers over IServiceLocator. Lookups go through FindService and cast to the requested
 * type. Registrations go to an IGlobalServiceTable, which is either the locator itself or a
 * service found through it. The Throw variants and the configuration shortcuts turn a missing
 * service into an InvalidOperationException.
 */
using System;
using Dralevio.Configuration.Manager;

namespace Dralevio.Common.Components
{
	/// <summary>
	/// Typed lookup and registration through a service locator. Services are registered in the
	/// IGlobalServiceTable that the locator is, or else finds.
	/// </summary>
	public static class IServiceLocatorExt
	{
		public static TService Find<TService>(this IServiceLocator ak_Locator) where TService : class
		{
			// The `as` cast gives null both when nothing is found and when the object found is not
			// a TService, so callers cannot tell these two cases apart.
			return ak_Locator.FindService(typeof(TService)) as TService;
		}

		public static bool TryFind<TService>(this IServiceLocator ak_Locator, out TService ak_Service) where TService : class
		{
			ak_Service = ak_Locator.Find<TService>();
			return ak_Service != null;
		}

		public static TService FindThrow<TService>(this IServiceLocator ak_Locator) where TService : class
		{
			return ak_Locator.Find<TService>() ?? throw new InvalidOperationException($"The service {typeof(TService).FullName} is missing.");
		}

		/// <summary>
		/// The key is typeof(TService), the type argument, not the object's runtime type: after
		/// Register&lt;IFoo&gt;(foo), Find&lt;IFoo&gt; returns foo, but Find&lt;Foo&gt; looks under
		/// another key. Returns false when no table can be reached.
		/// </summary>
		public static bool TryRegister<TService>(this IServiceLocator ak_Locator, TService ak_Service) where TService : class
		{
			IGlobalServiceTable lk_Table = Table(ak_Locator);
			return lk_Table != null && lk_Table.TryRegister(typeof(TService), ak_Service);
		}

		public static void Register<TService>(this IServiceLocator ak_Locator, TService ak_Service) where TService : class
		{
			if (!ak_Locator.TryRegister(ak_Service))
				throw new InvalidOperationException($"The service {typeof(TService).FullName} could not be registered.");
		}

		public static bool TryUnregister<TService>(this IServiceLocator ak_Locator, TService ak_Service) where TService : class
		{
			IGlobalServiceTable lk_Table = Table(ak_Locator);
			return lk_Table != null && lk_Table.TryUnregister(typeof(TService), ak_Service);
		}

		/// <summary>
		/// A locator that is a table itself is used directly. Otherwise the table must have been
		/// registered as IGlobalServiceTable under this locator.
		/// </summary>
		private static IGlobalServiceTable Table(IServiceLocator ak_Locator) => ak_Locator as IGlobalServiceTable ?? ak_Locator.Find<IGlobalServiceTable>();

		public static IEnvironmentDescription GetEnvironmentDescription(this IServiceLocator ak_Locator)
		{
			return ak_Locator.FindThrow<IEnvironmentDescription>();
		}

		public static IConfigurationManager GetConfigurationManager(this IServiceLocator ak_Locator)
		{
			return ak_Locator.FindThrow<IConfigurationManager>();
		}

		public static T GetConfigurationElement<T>(this IServiceLocator ak_Locator, string as_ConfigurationName, string as_Path)
		{
			// Fails with InvalidOperationException when no IConfigurationManager is registered,
			// before any element is read.
			return ak_Locator.GetConfigurationManager().GetElement<T>(as_ConfigurationName, as_Path);
		}
	}
}
