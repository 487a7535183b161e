/*
 * Hosts the performance monitor as a component with the lifecycle Initialize, then Activate and
 * Deactivate, then Dispose. Initialize only checks and stores the XML-mapped arguments and the
 * service locator. Activate builds the repository from the expanded database path, wraps it in a
 * k_PerformanceMonitor and registers that as IPerformanceMonitor; Deactivate unregisters it and
 * disposes both. Whether the component is active depends only on whether a monitor instance
 * exists.
 */
namespace Dralevio.Longinus.Client.PerformanceSystem
{
	using System;
	using System.Xml.Serialization;
	using Dralevio.Common.Components;
	using Dralevio.Framework;
	using Dralevio.Framework.Diagnostic;
	using global::SiteKiosk.Remote.Client;

	/// <summary>
	/// Component that provides the IPerformanceMonitor
	/// </summary>
	[ComponentConfigurationTypeAttribute(typeof(k_PerformanceMonitorComponent.k_Arguments))]
	public class k_PerformanceMonitorComponent : IComponent, IServiceLocator, IDisposable, IActivatable
	{
		/// <summary>
		/// One logger is shared by all instances and is created in the static constructor.
		/// </summary>
		static ILogger mr_Log;

		static k_PerformanceMonitorComponent()
		{
			mr_Log = LoggerFactory.Default.Create("k_PerformanceMonitorComponent");
		}

		k_Arguments mr_Args;
		IServiceLocator mr_ServiceLocator;
		PerformanceRepository mr_Repository;
		k_PerformanceMonitor mr_PerformanceMonitor;
		#region IComponent Members

		public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
		{
			mr_Args = ak_Arguments as k_Arguments;
			if (mr_Args == null)
				throw new ArgumentNullException("ak_Arguments", "Contract violation");

			// A missing PerformanceDbFullName element fails here, not later in Activate.
			if (mr_Args.ms_PerformanceDbFullName == null)
				throw new ArgumentNullException("mr_Args.PerformanceDbFullName", "Contract violation");

			mr_ServiceLocator = ak_SvLocator;
		}

		public object FindService(Type ak_Type)
		{
			if (ak_Type == typeof(IPerformanceMonitor))
				return mr_PerformanceMonitor;

			return null;

		}

		public void Dispose()
		{
			DisposeAll();
			mr_ServiceLocator = null;
			mr_Log.Info("Dispose complete");
		}

		#endregion

		#region IActivatable

		public void Activate()
		{
			if (IsActive)
				return;

			// The configured path is expanded through the environment description before the
			// repository opens it.
			string fileName = mr_ServiceLocator.GetEnvironmentDescription().ExpandPath(mr_Args.ms_PerformanceDbFullName);

			IDbFactoryCreator dbfactoryCreator = mr_ServiceLocator.FindThrow<IDbFactoryCreator>();
			IPerformanceCounterHelper performanceCounterHelper = mr_ServiceLocator.FindThrow<IPerformanceCounterHelper>();
			ILoggerFactory logFactory = mr_ServiceLocator.FindThrow<ILoggerFactory>();
			mr_Repository = new PerformanceRepository(dbfactoryCreator, performanceCounterHelper, fileName, logFactory);
			// The scheduler is fetched with Find, not FindThrow; a missing scheduler therefore
			// surfaces from the monitor constructor's NotNull check.
			mr_PerformanceMonitor = new k_PerformanceMonitor(mr_Repository, logFactory, mr_ServiceLocator.Find<Dralevio.Common.IScheduler>());
			// The monitor is built before Init, so its handlers are already subscribed to the
			// repository's events when Init runs.
			mr_Repository.Init();
			mr_ServiceLocator.TryRegister<IPerformanceMonitor>(mr_PerformanceMonitor);

			mr_Log.Info("Successfully activated");
		}

		public void Deactivate()
		{
			if (!IsActive)
				return;

			// The service is unregistered before disposal, so it is no longer found through the
			// locator while it is being torn down.
			mr_ServiceLocator.TryUnregister<IPerformanceMonitor>(mr_PerformanceMonitor);

			DisposeAll();

			mr_Log.Info("Successfully deactivated");
		}

		private void DisposeAll()
		{
			mr_PerformanceMonitor.SafeDispose(null);
			// Clearing the monitor reference makes IsActive false and lets a later Activate build
			// everything again.
			mr_PerformanceMonitor = null;

			mr_Repository.SafeDispose(null);
		}

		public Boolean IsActive
		{
			get
			{
				return mr_PerformanceMonitor != null;
			}
		}
		#endregion

		#region XML Mapping

		[XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
		public class k_Arguments
		{
			/// <summary>
			/// Name of the file to where the registered counter information are stored.
			/// </summary>
			[XmlElement("PerformanceDbFullName")]
			public string ms_PerformanceDbFullName;
		}
		#endregion
	}
}
