using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace Dralevio.Configuration.ReaderWriter
{
	/// <summary>What the element reader stands on.</summary>
	public enum e_ConfigurationNodeType
	{
		None,
		Element,
		EndElement
	}

	/// <summary>
	/// Walks the elements of an XML document: it stands on the start or the end of an element
	/// (an empty element has both), skipping text between elements. It starts on the root element.
	/// </summary>
	public sealed class k_XmlElementReader
	{
		private readonly XmlReader mk_Reader;
		private bool mb_AtEndOfEmpty;

		public k_XmlElementReader(XmlReader ak_Reader)
		{
			mk_Reader = ak_Reader ?? throw new ArgumentNullException(nameof(ak_Reader));
			mk_Reader.MoveToContent();
		}

		public string Name => mk_Reader.LocalName;

		public e_ConfigurationNodeType Type
		{
			get
			{
				if (mb_AtEndOfEmpty)
					return e_ConfigurationNodeType.EndElement;
				switch (mk_Reader.NodeType)
				{
					case XmlNodeType.Element: return e_ConfigurationNodeType.Element;
					case XmlNodeType.EndElement: return e_ConfigurationNodeType.EndElement;
					default: return e_ConfigurationNodeType.None;
				}
			}
		}

		/// <summary>Goes to the next start or end of an element.</summary>
		public void MoveToNext()
		{
			if (mk_Reader.NodeType == XmlNodeType.Element && mk_Reader.IsEmptyElement && !mb_AtEndOfEmpty)
			{
				mb_AtEndOfEmpty = true;
				return;
			}
			mb_AtEndOfEmpty = false;
			mk_Reader.Read();
			SkipText();
		}

		/// <summary>Goes past the element it stands on, with all it holds.</summary>
		public void Skip()
		{
			mb_AtEndOfEmpty = false;
			mk_Reader.Skip();
			SkipText();
		}

		/// <summary>
		/// Reads the text of the element it stands on as a value of the type (invariant culture)
		/// and goes past the element; false, having gone past it, if the text is no such value.
		/// </summary>
		public bool TryReadValue(Type ak_Type, ref object ak_Value)
		{
			string ls_Text = mk_Reader.ReadElementContentAsString();
			SkipText();
			try
			{
				ak_Value = ak_Type == typeof(string) ? ls_Text : TypeDescriptor.GetConverter(ak_Type).ConvertFromString(null, CultureInfo.InvariantCulture, ls_Text);
				return true;
			}
			catch (Exception x) when (x is FormatException || x is NotSupportedException || x.InnerException is FormatException || x.InnerException is OverflowException)
			{
				return false;
			}
		}

		private void SkipText()
		{
			while (!mk_Reader.EOF && mk_Reader.NodeType != XmlNodeType.Element && mk_Reader.NodeType != XmlNodeType.EndElement)
				mk_Reader.Read();
		}
	}

	/// <summary>Writes elements with text to an XML writer; Dispose flushes the writer.</summary>
	public sealed class k_XmlElementWriter : IDisposable
	{
		private readonly XmlWriter mk_Writer;

		public k_XmlElementWriter(XmlWriter ak_Writer)
		{
			mk_Writer = ak_Writer ?? throw new ArgumentNullException(nameof(ak_Writer));
		}

		public void WriteStartDocument() => mk_Writer.WriteStartDocument();
		public void WriteEndDocument() => mk_Writer.WriteEndDocument();
		public void WriteStartElement(string as_Name) => mk_Writer.WriteStartElement(as_Name);
		public void WriteEndElement() => mk_Writer.WriteEndElement();
		public void WriteElement(string as_Name, string as_Value) => mk_Writer.WriteElementString(as_Name, as_Value);

		public void Dispose() => mk_Writer.Flush();
	}
}
