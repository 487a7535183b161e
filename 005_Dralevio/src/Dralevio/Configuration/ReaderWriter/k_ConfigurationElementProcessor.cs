/*
 * Read and Write pass the root type's converter into ReadValue and WriteValue, which choose one
 * form per value in a fixed order: byte array first, then text, then XmlSerializer for unmarked
 * classes, and finally a marked element read property by property. ReadProperty and WriteValue's
 * loop handle list and dictionary properties and recurse for the items. DeserializeXml and the
 * XmlSerializer branch of WriteValue are built as a pair, so a serialized object keeps the name of
 * the element it is stored in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Dralevio.Configuration.ReaderWriter
{
	/// <summary>
	/// Reads an object from an XML element and writes it into one. A class marked
	/// [ConfigurationElement] is kept by its [ConfigurationProperty] properties, one child element
	/// each (lists and dictionaries as item elements, values as invariant text, byte arrays as
	/// base64); any other class is kept by XmlSerializer, whatever name and namespace the element has.
	/// </summary>
	public sealed class k_ConfigurationElementProcessor
	{
		private readonly Type mk_Type;

		public k_ConfigurationElementProcessor(Type ak_Type)
		{
			mk_Type = ak_Type ?? throw new ArgumentNullException(nameof(ak_Type));
		}

		public object Read(XElement ak_Element) => ReadValue(mk_Type, ak_Element, TypeDescriptor.GetConverter(mk_Type));

		/// <summary>
		/// The converter belongs to the declared type, while WriteValue takes the runtime type of
		/// the value for its checks.
		/// </summary>
		public void Write(object ak_Object, XElement ak_Element) => WriteValue(ak_Object, ak_Element, TypeDescriptor.GetConverter(mk_Type));

		/// <summary>
		/// Deserializes the element with XmlSerializer into the type. The element and its
		/// descendants of the element's namespace are read as if they were in the namespace the
		/// type's XmlRoot names, so the same type loads from either.
		/// </summary>
		public static object DeserializeXml(Type ak_Type, XElement ak_Element)
		{
			// A type without XmlRoot, or one whose XmlRoot names no namespace, is read in the
			// empty namespace.
			XNamespace lk_Namespace = ak_Type.GetCustomAttribute<XmlRootAttribute>()?.Namespace ?? string.Empty;
			// The copy is changed instead, so the caller's element keeps its names.
			var lk_Copy = new XElement(ak_Element);
			XNamespace lk_From = lk_Copy.Name.Namespace;
			// The nodes are listed first because the loop renames the nodes it walks.
			foreach (XElement lk_Node in lk_Copy.DescendantsAndSelf().ToList())
			{
				// Dropping xmlns declarations keeps old prefixes from staying bound; for example,
				// with no XmlRoot namespace, <a xmlns="urn:x"><b/></a> becomes <a><b/></a>.
				// Descendants in other namespaces keep them.
				lk_Node.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
				if (lk_Node.Name.Namespace == lk_From)
					lk_Node.Name = lk_Namespace + lk_Node.Name.LocalName;
			}
			// The root override takes the element's own local name, so XmlSerializer accepts
			// whatever name the element has.
			var lk_Root = new XmlRootAttribute(lk_Copy.Name.LocalName) { Namespace = lk_Namespace.NamespaceName };
			using (var lk_Reader = lk_Copy.CreateReader())
				return new XmlSerializer(ak_Type, lk_Root).Deserialize(lk_Reader);
		}

		private static bool IsElement(Type ak_Type) => ak_Type.GetCustomAttribute<ConfigurationElementAttribute>() != null;

		private static bool IsText(Type ak_Type, TypeConverter ak_Converter)
		{
			// A marked class is never text, even when its converter accepts strings; int, string
			// or enum values are text, while a plain class whose converter rejects strings goes to
			// XmlSerializer.
			return !IsElement(ak_Type) && ak_Converter.CanConvertFrom(typeof(string));
		}

		private static IEnumerable<(PropertyInfo Property, ConfigurationPropertyAttribute Attribute)> Properties(Type ak_Type)
		{
			return ak_Type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Select(p => (p, p.GetCustomAttribute<ConfigurationPropertyAttribute>()))
				.Where(p => p.Item2 != null);
		}

		private static object ReadValue(Type ak_Type, XElement ak_Element, TypeConverter ak_Converter)
		{
			if (ak_Type == typeof(byte[]))
				return Convert.FromBase64String(ak_Element.Value);
			if (IsText(ak_Type, ak_Converter))
				return ak_Converter.ConvertFromInvariantString(ak_Element.Value);
			if (!IsElement(ak_Type))
				return DeserializeXml(ak_Type, ak_Element);

			// The marked type needs a public parameterless constructor, or Activator throws.
			object lk_Object = Activator.CreateInstance(ak_Type);
			PropertyDescriptorCollection lk_Descriptors = TypeDescriptor.GetProperties(ak_Type);
			foreach (var (lk_Property, lk_Attribute) in Properties(ak_Type))
			{
				string ls_Name = lk_Attribute.Name ?? lk_Property.Name;
				// The child is matched by local name only, taking the first match and ignoring its
				// namespace.
				XElement lk_Child = ak_Element.Elements().FirstOrDefault(e => e.Name.LocalName == ls_Name);
				if (lk_Child == null)
				{
					if (lk_Attribute.IsRequired)
						throw new InvalidDataException($"The configuration element '{ak_Element.Name.LocalName}' lacks '{ls_Name}'.");
					// DefaultValue is assigned without conversion, so its type must fit the
					// property; a null DefaultValue leaves the value the constructor set.
					if (lk_Attribute.DefaultValue != null)
						lk_Property.SetValue(lk_Object, lk_Attribute.DefaultValue);
					continue;
				}
				lk_Property.SetValue(lk_Object, ReadProperty(lk_Property, lk_Descriptors[lk_Property.Name].Converter, lk_Child));
			}
			return lk_Object;
		}

		private static object ReadProperty(PropertyInfo ak_Property, TypeConverter ak_Converter, XElement ak_Element)
		{
			var lk_List = ak_Property.GetCustomAttribute<ConfigurationListAttribute>();
			if (lk_List != null)
			{
				// The value is always a List<T> of the first generic argument, so the property
				// type must accept one; an element with no items gives an empty list, not null.
				Type lk_ItemType = ak_Property.PropertyType.GetGenericArguments()[0];
				var lk_Items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(lk_ItemType));
				foreach (XElement lk_Item in ak_Element.Elements().Where(e => e.Name.LocalName == lk_List.ItemName))
					lk_Items.Add(ReadValue(lk_ItemType, lk_Item, TypeDescriptor.GetConverter(lk_ItemType)));
				return lk_Items;
			}
			var lk_Dictionary = ak_Property.GetCustomAttribute<ConfigurationDictionaryAttribute>();
			if (lk_Dictionary != null)
			{
				var lk_Entries = new Dictionary<string, string>();
				foreach (XElement lk_Item in ak_Element.Elements().Where(e => e.Name.LocalName == lk_Dictionary.ItemName))
					lk_Entries[(string)lk_Item.Attribute(lk_Dictionary.KeyName)] = (string)lk_Item.Attribute(lk_Dictionary.ValueName);
				return lk_Entries;
			}
			return ReadValue(ak_Property.PropertyType, ak_Element, ak_Converter);
		}

		private static void WriteValue(object ak_Value, XElement ak_Element, TypeConverter ak_Converter)
		{
			Type lk_Type = ak_Value.GetType();
			// A null value would throw at GetType; SetElement and the property loop skip nulls
			// before they get here.
			if (ak_Value is byte[] lk_Bytes)
			{
				ak_Element.Value = Convert.ToBase64String(lk_Bytes);
				return;
			}
			if (IsText(lk_Type, ak_Converter))
			{
				ak_Element.Value = ak_Converter.ConvertToInvariantString(ak_Value);
				return;
			}
			if (!IsElement(lk_Type))
			{
				var lk_Document = new XDocument();
				using (var lk_Writer = lk_Document.CreateWriter())
					new XmlSerializer(lk_Type).Serialize(lk_Writer, ak_Value);
				// Only the root's non-namespace attributes and its child nodes are moved, so the
				// target keeps its own name.
				ak_Element.Add(lk_Document.Root.Attributes().Where(a => !a.IsNamespaceDeclaration), lk_Document.Root.Nodes());
				return;
			}

			PropertyDescriptorCollection lk_Descriptors = TypeDescriptor.GetProperties(lk_Type);
			XNamespace lk_Namespace = ak_Element.Name.Namespace;
			foreach (var (lk_Property, lk_Attribute) in Properties(lk_Type))
			{
				object lk_Value = lk_Property.GetValue(ak_Value);
				// A null property writes no child, so on reading it back the property gets
				// DefaultValue, or the read throws if the property is required.
				if (lk_Value == null)
					continue;
				var lk_Child = new XElement(lk_Namespace + (lk_Attribute.Name ?? lk_Property.Name));
				ak_Element.Add(lk_Child);
				var lk_List = lk_Property.GetCustomAttribute<ConfigurationListAttribute>();
				var lk_Dictionary = lk_Property.GetCustomAttribute<ConfigurationDictionaryAttribute>();
				if (lk_List != null)
				{
					foreach (object lk_Item in (IEnumerable)lk_Value)
					{
						var lk_ItemElement = new XElement(lk_Namespace + lk_List.ItemName);
						lk_Child.Add(lk_ItemElement);
						// Each item's converter comes from its runtime type.
						WriteValue(lk_Item, lk_ItemElement, TypeDescriptor.GetConverter(lk_Item.GetType()));
					}
				}
				else if (lk_Dictionary != null)
				{
					foreach (KeyValuePair<string, string> lk_Entry in (IDictionary<string, string>)lk_Value)
						lk_Child.Add(new XElement(lk_Namespace + lk_Dictionary.ItemName,
							new XAttribute(lk_Dictionary.KeyName, lk_Entry.Key), new XAttribute(lk_Dictionary.ValueName, lk_Entry.Value ?? string.Empty)));
				}
				else
				{
					WriteValue(lk_Value, lk_Child, lk_Descriptors[lk_Property.Name].Converter);
				}
			}
		}
	}
}
