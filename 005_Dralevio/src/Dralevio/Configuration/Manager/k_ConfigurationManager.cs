using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dralevio.Common;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration.Manager
{
	/// <summary>
	/// The named configurations. An element is found by its path, the names of the XML elements
	/// from the root on, separated by '/'.
	/// </summary>
	public interface IConfigurationManager
	{
		k_Configuration GetConfiguration(string as_Name);
		T GetElement<T>(string as_Name, string as_Path);
	}

	/// <summary>
	/// One configuration: its file is read when first used; SetElement changes the document and
	/// Write saves it.
	/// </summary>
	public class k_Configuration
	{
		private XDocument mk_Document;

		public IConfigFileSource Source { get; set; }

		/// <summary>Raised after SetElement with the path and the value.</summary>
		public event Action<k_Configuration, string, object> ElementChanged;

		/// <summary>The element at the path as a T; default(T) if the path has no element.</summary>
		public T GetElement<T>(string as_Path)
		{
			lock (this)
			{
				XElement lk_Element = Find(as_Path, false);
				return lk_Element == null ? default(T) : (T)new k_ConfigurationElementProcessor(typeof(T)).Read(lk_Element);
			}
		}

		public void SetElement(string as_Path, object ak_Value)
		{
			lock (this)
			{
				XElement lk_Element = Find(as_Path, true);
				lk_Element.RemoveAll();
				if (ak_Value != null)
					new k_ConfigurationElementProcessor(ak_Value.GetType()).Write(ak_Value, lk_Element);
			}
			ElementChanged?.Invoke(this, as_Path, ak_Value);
		}

		public void Write()
		{
			lock (this)
				Source.Save(Document);
		}

		private XDocument Document => mk_Document ?? (mk_Document = Source.Load());

		private XElement Find(string as_Path, bool ab_Create)
		{
			XElement lk_Element = Document.Root;
			foreach (string ls_Name in as_Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				XElement lk_Child = lk_Element.Elements().FirstOrDefault(e => e.Name.LocalName == ls_Name);
				if (lk_Child == null)
				{
					if (!ab_Create)
						return null;
					lk_Element.Add(lk_Child = new XElement(lk_Element.Name.Namespace + ls_Name));
				}
				lk_Element = lk_Child;
			}
			return lk_Element;
		}
	}

	/// <summary>
	/// Holds the configurations by name; a changed element is announced through the event broker
	/// as EventStrings.PathChange.
	/// </summary>
	public class k_ConfigurationManager : IConfigurationManager, IConfigFileManager
	{
		private readonly Dictionary<string, k_Configuration> mk_Configurations = new Dictionary<string, k_Configuration>(StringComparer.OrdinalIgnoreCase);
		private readonly IEventBroker mk_EventBroker;

		public k_ConfigurationManager(IEventBroker ak_EventBroker)
		{
			mk_EventBroker = ak_EventBroker;
		}

		public k_Configuration GetConfiguration(string as_Name)
		{
			lock (mk_Configurations)
			{
				if (!mk_Configurations.TryGetValue(as_Name, out k_Configuration lk_Configuration))
					throw new KeyNotFoundException($"There is no configuration '{as_Name}'.");
				return lk_Configuration;
			}
		}

		public T GetElement<T>(string as_Name, string as_Path) => GetConfiguration(as_Name).GetElement<T>(as_Path);

		public IConfigFileSource GetConfigFile(string as_Name) => GetConfiguration(as_Name).Source;

		public void AddConfiguration(string as_Name, k_Configuration ak_Configuration)
		{
			lock (mk_Configurations)
				mk_Configurations.Add(as_Name, ak_Configuration);
			ak_Configuration.ElementChanged += (c, p, v) => mk_EventBroker?.Raise(EventStrings.PathChange, this, new EventArgs<string, string, object>(as_Name, p, v));
		}

		public bool RemoveConfiguration(string as_Name)
		{
			lock (mk_Configurations)
				return mk_Configurations.Remove(as_Name);
		}
	}
}
