using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Dralevio.Configuration.ReaderWriter;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Common.Components
{
	/// <summary>The loaded components, activated by set.</summary>
	public interface IComponentLoader
	{
		/// <summary>The components initialized and not yet disposed, in the order they were loaded.</summary>
		IEnumerable<IComponent> ActiveComponents { get; }

		/// <summary>Activates the IActivatable components of the set, in the order they were loaded.</summary>
		void ActivateSet(string as_SetName);
	}

	/// <summary>
	/// Loads the components a loader configuration lists, in file order:
	/// <code>
	/// &lt;Components&gt;
	///   &lt;Component Type="Namespace.Class, Assembly" Set="first"&gt;
	///     &lt;Arguments&gt;…&lt;/Arguments&gt;
	///   &lt;/Component&gt;
	/// &lt;/Components&gt;
	/// </code>
	/// Each is created with its default constructor and initialized with the service locator and
	/// its Arguments, deserialized with XmlSerializer into the type its [ComponentConfigurationType]
	/// names (in the LoaderConfig/2006 namespace of either vendor). A component that fails to load
	/// is logged and left out. Dispose deactivates and disposes them in reverse order.
	/// </summary>
	public sealed class k_ComponentLoader : IComponentLoader, IDisposable
	{
		private readonly IServiceLocator mk_Locator;
		private readonly ILogger mk_Logger;
		private readonly List<(IComponent Component, string Set)> mk_Components = new List<(IComponent, string)>();

		public k_ComponentLoader(IServiceLocator ak_Locator, ILogger ak_Logger)
		{
			mk_Locator = ak_Locator ?? throw new ArgumentNullException(nameof(ak_Locator));
			mk_Logger = ak_Logger ?? throw new ArgumentNullException(nameof(ak_Logger));
		}

		public IEnumerable<IComponent> ActiveComponents
		{
			get
			{
				lock (mk_Components)
					return mk_Components.Select(c => c.Component).ToList();
			}
		}

		/// <summary>Loads the Component elements of the Components element under the root.</summary>
		public void Load(XElement ak_Root)
		{
			IEnumerable<XElement> lk_Entries = ak_Root.Elements().Where(e => e.Name.LocalName == "Components")
				.SelectMany(e => e.Elements()).Where(e => e.Name.LocalName == "Component");
			foreach (XElement lk_Entry in lk_Entries)
			{
				string ls_Type = (string)lk_Entry.Attribute("Type");
				string ls_Set = (string)lk_Entry.Attribute("Set");
				try
				{
					Type lk_Type = Type.GetType(ls_Type, true);
					mk_Logger.Info("Loading component {0} (set '{1}').", lk_Type.Name, ls_Set ?? string.Empty);
					var lk_Component = (IComponent)Activator.CreateInstance(lk_Type);
					lk_Component.Initialize(mk_Locator, ReadArguments(lk_Type, lk_Entry));
					lock (mk_Components)
						mk_Components.Add((lk_Component, ls_Set));
					mk_Logger.Info("Loaded component {0}.", lk_Type.Name);
				}
				catch (Exception x)
				{
					mk_Logger.Error(x, "Loading component {0} failed: {1}", ls_Type, (x as TargetInvocationException)?.InnerException?.Message ?? x.Message);
				}
			}
		}

		private static object ReadArguments(Type ak_Type, XElement ak_Entry)
		{
			Type lk_ArgumentsType = ak_Type.GetCustomAttribute<ComponentConfigurationTypeAttribute>(false)?.Type;
			XElement lk_Arguments = ak_Entry.Elements().FirstOrDefault(e => e.Name.LocalName == "Arguments");
			return lk_ArgumentsType == null || lk_Arguments == null ? null : k_ConfigurationElementProcessor.DeserializeXml(lk_ArgumentsType, lk_Arguments);
		}

		public void ActivateSet(string as_SetName)
		{
			mk_Logger.Info("Activating set '{0}'.", as_SetName);
			foreach (var (lk_Component, ls_Set) in Entries().Where(c => c.Set == as_SetName))
			{
				if (!(lk_Component is IActivatable lk_Activatable) || lk_Activatable.IsActive)
					continue;
				try
				{
					lk_Activatable.Activate();
					mk_Logger.Info("Activated component {0}.", lk_Component.GetType().Name);
				}
				catch (Exception x)
				{
					mk_Logger.Error(x, "Activating component {0} failed: {1}", lk_Component.GetType().Name, x.Message);
				}
			}
		}

		public void Dispose()
		{
			List<(IComponent Component, string Set)> lk_Entries = Entries();
			lock (mk_Components)
				mk_Components.Clear();
			for (int li_Index = lk_Entries.Count - 1; li_Index >= 0; li_Index--)
			{
				IComponent lk_Component = lk_Entries[li_Index].Component;
				try
				{
					if (lk_Component is IActivatable lk_Activatable && lk_Activatable.IsActive)
						lk_Activatable.Deactivate();
					lk_Component.Dispose();
					mk_Logger.Info("Disposed component {0}.", lk_Component.GetType().Name);
				}
				catch (Exception x)
				{
					mk_Logger.Error(x, "Disposing component {0} failed: {1}", lk_Component.GetType().Name, x.Message);
				}
			}
		}

		private List<(IComponent Component, string Set)> Entries()
		{
			lock (mk_Components)
				return mk_Components.ToList();
		}
	}
}
