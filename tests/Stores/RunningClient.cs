using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dralevio.Common.Components;
using Dralevio.Longinus.Launcher;
using Xunit;

namespace Tests.Stores
{
	/// <summary>
	/// Sees the running client through the locator it is initialized with, on the thread that starts
	/// the client (RunAsync loads the components before it first waits), so clients of several tests
	/// may start at once.
	/// </summary>
	public sealed class StoreProbe : IComponent
	{
		[ThreadStatic] public static IServiceLocator Locator;
		[ThreadStatic] public static Action<IServiceLocator> OnInitialize;

		public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
		{
			Locator = ak_SvLocator;
			OnInitialize?.Invoke(ak_SvLocator);
		}

		public object FindService(Type ak_Type) => null;
		public void Dispose() { }
	}

	/// <summary>
	/// The launcher's client (Program.RunAsync) with the shipped loader configuration and a probe
	/// loaded last (or just before the component whose type holds as_ProbeBefore), on a data folder
	/// of its own; Dispose stops it.
	/// </summary>
	public sealed class RunningClient : IDisposable
	{
		private readonly TaskCompletionSource<bool> mk_Stop = new TaskCompletionSource<bool>();
		private readonly Task<int> mk_Run;

		public RunningClient(string as_Data = null, Action<IServiceLocator> ak_OnInitialize = null, string as_ProbeBefore = null, string as_GeoPosition = null, string as_ServiceBaseAddress = null)
		{
			Data = as_Data ?? Path.Combine(Path.GetTempPath(), "stores-" + Guid.NewGuid().ToString("N"));
			var k_Config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderConfig.xml"));
			XNamespace k_Ns = k_Config.Root.Name.Namespace;
			XElement k_Components = k_Config.Root.Element(k_Ns + "Components"), k_Probe = new XElement(k_Ns + "Component", new XAttribute("Type", typeof(StoreProbe).AssemblyQualifiedName));
			if (as_ProbeBefore == null)
				k_Components.Add(k_Probe);
			else
				k_Components.Elements().First(e => ((string)e.Attribute("Type")).Contains(as_ProbeBefore)).AddBeforeSelf(k_Probe);
			k_Config.Save(Data + ".xml");
			StoreProbe.OnInitialize = ak_OnInitialize;
			mk_Run = Program.RunAsync(Data + ".xml", Data, () => false, mk_Stop.Task, as_GeoPosition, as_ServiceBaseAddress);
			if (mk_Run.IsFaulted)
				mk_Run.GetAwaiter().GetResult(); // a start that failed shows its own error
			Locator = StoreProbe.Locator;
		}

		public string Data { get; }

		public IServiceLocator Locator { get; }

		public T Find<T>() where T : class => Locator.FindThrow<T>();

		public void Dispose()
		{
			mk_Stop.TrySetResult(true);
			Assert.Equal(0, mk_Run.GetAwaiter().GetResult());
		}
	}
}
