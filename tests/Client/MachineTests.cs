/*
 * Checks the order in which Machine looks up services, with a Provider component loaded from a
 * small loader configuration. The event broker is in the global table, the logger factory is given
 * to the Machine, and Provider registers one Service through the locator and offers another
 * through FindService. Registering IRegistered in the global table afterwards changes the answer,
 * so the global table is asked before the component registrations.
 */
using System;
using System.IO;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Xunit;

namespace Tests.Client
{
	public class MachineTests
	{
		public interface IRegistered { }
		public interface IOwn { }
		public sealed class Service : IRegistered, IOwn { }

		/// <summary>Registers one service and offers two more through FindService.</summary>
		public sealed class Provider : IComponent
		{
			public static readonly Service Registered = new Service();
			public static readonly Service Offered = new Service();

			public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments) => ak_SvLocator.TryRegister<IRegistered>(Registered);
			/// <summary>
			/// Offers Offered for both interfaces, so IRegistered resolving to Registered proves
			/// the registration is found before the component is asked.
			/// </summary>
			public object FindService(Type ak_Type) => ak_Type == typeof(IRegistered) || ak_Type == typeof(IOwn) ? Offered : null;
			public void Dispose() { }
		}

		[Fact]
		public void FindsInTheGlobalTableThenItsOwnThenLoggerFactoryAndEventBrokerThenTheComponents()
		{
			string s_Data = Path.Combine(Path.GetTempPath(), "machine-" + Guid.NewGuid().ToString("N"));
			string s_Config = s_Data + ".xml";
			File.WriteAllText(s_Config, "<LoaderConfig xmlns='http://schemas.dralevio.com/Pcf/LoaderConfig/2006'><Components>"
				+ "<Component Type='" + typeof(Provider).AssemblyQualifiedName + "' /></Components></LoaderConfig>");

			var k_Global = new k_GlobalServiceTable();
			var k_GlobalBroker = new k_EventBroker();
			k_Global.Register<IEventBroker>(k_GlobalBroker);
			var k_Factory = new LoggerFactory();
			using (var k_Machine = new Machine(k_Factory, k_Global, s_Data, () => false))
			{
				k_Machine.Start(s_Config);
				Assert.Same(k_GlobalBroker, k_Machine.FindService(typeof(IEventBroker)));
				Assert.Same(k_Factory, k_Machine.FindService(typeof(ILoggerFactory)));
				Assert.Same(Provider.Registered, k_Machine.FindService(typeof(IRegistered)));
				// IOwn is only offered by the component, so it comes from its FindService.
				Assert.Same(Provider.Offered, k_Machine.FindService(typeof(IOwn)));

				k_Global.Register<IRegistered>(new Service());
				Assert.NotSame(Provider.Registered, k_Machine.FindService(typeof(IRegistered)));
			}
		}
	}
}
