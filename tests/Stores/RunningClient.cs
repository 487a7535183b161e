using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dralevio.Common.Components;
using Dralevio.Longinus.Launcher;
using Xunit;

namespace Tests.Stores
{
	/// <summary>Sees the running client through the locator it is initialized with.</summary>
	public sealed class StoreProbe : IComponent
	{
		public static IServiceLocator Locator;
		public static Action<IServiceLocator> OnInitialize;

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
	/// loaded last, on a data folder of its own; Dispose stops it. The tests that start it run one
	/// at a time (collection "Stores"), as the probe is shared.
	/// </summary>
	public sealed class RunningClient : IDisposable
	{
		private readonly TaskCompletionSource<bool> mk_Stop = new TaskCompletionSource<bool>();
		private readonly Task<int> mk_Run;

		public RunningClient(string as_Data = null, Action<IServiceLocator> ak_OnInitialize = null)
		{
			Data = as_Data ?? Path.Combine(Path.GetTempPath(), "stores-" + Guid.NewGuid().ToString("N"));
			var k_Config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderConfig.xml"));
			XNamespace k_Ns = k_Config.Root.Name.Namespace;
			k_Config.Root.Element(k_Ns + "Components").Add(new XElement(k_Ns + "Component", new XAttribute("Type", typeof(StoreProbe).AssemblyQualifiedName)));
			k_Config.Save(Data + ".xml");
			StoreProbe.OnInitialize = ak_OnInitialize;
			mk_Run = Program.RunAsync(Data + ".xml", Data, () => false, mk_Stop.Task);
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
