/*
 * Provides the client logic as a pluggable component. Initialize takes the IClient from the
 * service locator, wraps it in a ClientLogic, registers that object and logs the event.
 * FindService returns the same object for both IClientLogic and IMaintenanceScreenManager, and
 * returns null before Initialize. Dispose unregisters it again.
 */
#region using directives

using System;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;

#endregion

namespace Dralevio.Longinus.Client
{
	/// <summary/>
	public sealed class MonitoringComponent : IComponent
	{
		#region Class data

		private static readonly ILogger m_Logger;


		private IClientLogic m_ClientLogic;
		private IServiceLocator m_ServiceLocator;     
		#endregion

		#region constructor
		/// <summary/>
		public MonitoringComponent()
		{ }

		static MonitoringComponent()
		{
			// The logger is static, so every instance shares one logger created from the default
			// factory.
			m_Logger = LoggerFactory.Default.Create(typeof(MonitoringComponent).FullName);
		}
		#endregion

		#region IComponent Members
		/// <summary/>
		public void Initialize(IServiceLocator svLocator, object arguments)
		{
			Microsoft.Requires.NotNull(svLocator, nameof(svLocator));

			m_ServiceLocator = svLocator;

			// FindThrow makes Initialize fail when no IClient is available.
			IClient client = svLocator.FindThrow<IClient>();

			// provide IClientLogic service
			m_ClientLogic = new ClientLogic(client);
			m_ServiceLocator.TryRegister(m_ClientLogic);

			m_Logger.Info("Monitoring component Initialized.");
		}

		/// <summary>
		/// Find service of type IClientLogic
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public object FindService(Type type)
		{
			// Any other type, or any call before Initialize, yields null.
			return (
				(type == typeof(IClientLogic)) ||
				(type == typeof(IMaintenanceScreenManager))
			) ? m_ClientLogic : null;
		}

		/// <summary/>
		public void Dispose()
		{
			// remove IClientLogic service
			m_ServiceLocator.TryUnregister(m_ClientLogic);

			m_Logger.Info("Monitoring component disposed.");
		}
		#endregion
	}

}
