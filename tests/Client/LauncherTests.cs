/*
 * Runs the launcher's Program.RunAsync twice on a copy of the shipped LoaderConfig.xml, with a
 * Probe added to the start set. The Probe keeps the locator it was initialised with in a static
 * field, so the test can look into the running client. Completing the stop task ends a run, which
 * must return 0. Both runs share one data folder, so a Local configuration value written in the
 * first run is read in the second.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dralevio.Common.Components;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Launcher;
using Xunit;

namespace Tests.Client
{
	public class LauncherTests
	{
		/// <summary>Sees the running client through the locator it is initialized with.</summary>
		public sealed class Probe : IComponent, IActivatable
		{
			public static IServiceLocator Locator;
			public static bool Disposed;

			public bool IsActive { get; private set; }
			/// <summary>
			/// Disposed is reset on each Initialize, so it reflects the latest run only.
			/// </summary>
			public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments) { Locator = ak_SvLocator; Disposed = false; }
			public void Activate() => IsActive = true;
			public void Deactivate() => IsActive = false;
			public object FindService(Type ak_Type) => ak_Type == typeof(Probe) ? this : null;
			public void Dispose() => Disposed = true;
		}

		[Fact]
		public async Task StartsFromTheShippedLoaderConfigStopsAndASecondStartFindsTheDataOfTheFirst()
		{
			string s_Data = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"));
			var k_Config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderConfig.xml"));
			XNamespace k_Ns = k_Config.Root.Name.Namespace;
			k_Config.Root.Element(k_Ns + "Components").Add(new XElement(k_Ns + "Component",
				new XAttribute("Type", typeof(Probe).AssemblyQualifiedName), new XAttribute("Set", "start")));
			string s_Config = s_Data + ".xml";
			k_Config.Save(s_Config);

			var k_Stop = new TaskCompletionSource<bool>();
			// The asserts right after this call assume the components are loaded and activated by
			// the time RunAsync returns its task.
			Task<int> k_Run = Program.RunAsync(s_Config, s_Data, () => false, k_Stop.Task);
			Assert.NotNull(Probe.Locator.Find<IProxyClientJobCreator>());
			Assert.True(Probe.Locator.Find<Probe>().IsActive);
			var k_Local = Probe.Locator.GetConfigurationManager().GetConfiguration("Local");
			k_Local.SetElement("Test/Value", "kept");
			// Write stores the value in the data folder, where the second run reads it.
			k_Local.Write();
			k_Stop.SetResult(true);
			Assert.Equal(0, await k_Run);
			Assert.True(Probe.Disposed);

			k_Stop = new TaskCompletionSource<bool>();
			k_Run = Program.RunAsync(s_Config, s_Data, () => false, k_Stop.Task);
			Assert.Equal("kept", Probe.Locator.GetConfigurationElement<string>("Local", "Test/Value"));
			k_Stop.SetResult(true);
			Assert.Equal(0, await k_Run);
		}
	}
}
