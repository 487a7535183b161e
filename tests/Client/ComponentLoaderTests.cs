/*
 * Tests the component loader with three Probe components described in an XML configuration built
 * in code, plus one entry that names a type which does not exist. Each Probe appends its lifecycle
 * calls to the static Log, and Load clears Log before loading, so the tests compare call orders.
 * An Arguments element is read into the type named by ComponentConfigurationType whichever of the
 * two namespaces it is written in, and a component without that attribute gets null arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Xunit;

namespace Tests.Client
{
	public class ComponentLoaderTests
	{
		private const string Dralevio = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006";
		private const string Vendor = "http://schemas.vendor.example/Pcf/LoaderConfig/2006";

		[XmlRoot("Arguments", Namespace = Dralevio)]
		public class DralevioArguments { [XmlElement("Value")] public string Value; }

		[XmlRoot("Arguments", Namespace = Vendor)]
		public class VendorArguments { [XmlElement("Value")] public string Value; }

		/// <summary>
		/// Static and shared by every Probe; xUnit runs the tests of one class one after another,
		/// so these tests do not interleave on it.
		/// </summary>
		public static readonly List<string> Log = new List<string>();

		public abstract class Probe : IComponent, IActivatable
		{
			public object Arguments;
			public bool IsActive { get; private set; }
			public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments) { Arguments = ak_Arguments; Log.Add("init " + GetType().Name); }
			public void Activate() { IsActive = true; Log.Add("activate " + GetType().Name); }
			public void Deactivate() { IsActive = false; Log.Add("deactivate " + GetType().Name); }
			public object FindService(Type ak_Type) => null;
			public void Dispose() => Log.Add("dispose " + GetType().Name);
		}

		[ComponentConfigurationType(typeof(VendorArguments))]
		public sealed class First : Probe { }

		[ComponentConfigurationType(typeof(DralevioArguments))]
		public sealed class Second : Probe { }

		public sealed class Third : Probe { }

		private static k_ComponentLoader Load()
		{
			Log.Clear();
			XNamespace k_Ns = Dralevio;
			// First's arguments are written in the loader's namespace yet declare VendorArguments,
			// and Second's are the other way round; the test expects each to be read into its
			// declared type.
			var k_Root = new XElement(k_Ns + "LoaderConfig", new XElement(k_Ns + "Components",
				new XElement(k_Ns + "Component", new XAttribute("Type", typeof(First).AssemblyQualifiedName), new XAttribute("Set", "start"),
					new XElement(k_Ns + "Arguments", new XElement(k_Ns + "Value", "one"))),
				new XElement(k_Ns + "Component", new XAttribute("Type", "Tests.Client.Missing, Tests")),
				new XElement(k_Ns + "Component", new XAttribute("Type", typeof(Second).AssemblyQualifiedName), new XAttribute("Set", "first"),
					XElement.Parse("<Arguments xmlns='" + Vendor + "'><Value>two</Value></Arguments>")),
				new XElement(k_Ns + "Component", new XAttribute("Type", typeof(Third).AssemblyQualifiedName), new XAttribute("Set", "start"),
					new XElement(k_Ns + "Arguments", new XElement(k_Ns + "Value", "three")))));
			var k_Loader = new k_ComponentLoader(new k_GlobalServiceTable(), LoggerFactory.Default.Create("test"));
			k_Loader.Load(k_Root);
			return k_Loader;
		}

		[Fact]
		public void LoadsInFileOrderWithArgumentsInTheNamedTypeFromEitherNamespace()
		{
			k_ComponentLoader k_Loader = Load();
			Assert.Equal(new[] { "init First", "init Second", "init Third" }, Log);

			// ActiveComponents lists the loaded components in file order even before any set is
			// activated.
			var k_Components = k_Loader.ActiveComponents.Cast<Probe>().ToList();
			Assert.Equal("one", Assert.IsType<VendorArguments>(k_Components[0].Arguments).Value);
			Assert.Equal("two", Assert.IsType<DralevioArguments>(k_Components[1].Arguments).Value);
			Assert.Null(k_Components[2].Arguments);
		}

		[Fact]
		public void ActivatesBySetAndDeactivatesAndDisposesInReverseOrder()
		{
			k_ComponentLoader k_Loader = Load();
			Log.Clear();
			// Only the components whose Set is "start" are activated, in file order.
			k_Loader.ActivateSet("start");
			Assert.Equal(new[] { "activate First", "activate Third" }, Log);
			k_Loader.ActivateSet("first");
			// Activating the same set twice adds nothing to the log.
			k_Loader.ActivateSet("first");
			Assert.Equal(new[] { "activate First", "activate Third", "activate Second" }, Log);

			Log.Clear();
			// Components are deactivated and disposed one at a time, in reverse of load order.
			k_Loader.Dispose();
			Assert.Equal(new[] { "deactivate Third", "dispose Third", "deactivate Second", "dispose Second", "deactivate First", "dispose First" }, Log);
			Assert.Empty(k_Loader.ActiveComponents);
		}
	}
}
