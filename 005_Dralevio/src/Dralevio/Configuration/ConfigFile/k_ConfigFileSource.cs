using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Dralevio.Configuration.Manager;

namespace Dralevio.Configuration.ConfigFile
{
	/// <summary>The XML file a configuration is kept in.</summary>
	public interface IConfigFileSource
	{
		string FullFileName { get; }
		XDocument Load();
		void Save(XDocument ak_Document);
	}

	/// <summary>The configurations by name, and the files they are kept in.</summary>
	public interface IConfigFileManager
	{
		IConfigFileSource GetConfigFile(string as_Name);
		void AddConfiguration(string as_Name, k_Configuration ak_Configuration);
		bool RemoveConfiguration(string as_Name);
	}

	/// <summary>
	/// A configuration file. A file that is missing or holds no XML reads as an empty document
	/// with the given root; before a save, the previous file is kept in up to ai_Backups numbered
	/// copies (file.1 the newest).
	/// </summary>
	public class k_ConfigFileSource : IConfigFileSource
	{
		private readonly int mi_Backups;
		private readonly string ms_RootName;
		private readonly Encoding mk_Encoding;

		public k_ConfigFileSource(string as_FullFileName, int ai_Backups, Encoding ak_Encoding)
			: this(as_FullFileName, ai_Backups, "Configuration", ak_Encoding)
		{
		}

		public k_ConfigFileSource(string as_FullFileName, int ai_Backups, string as_RootName, Encoding ak_Encoding)
		{
			FullFileName = as_FullFileName;
			mi_Backups = ai_Backups;
			ms_RootName = as_RootName;
			mk_Encoding = ak_Encoding;
		}

		public string FullFileName { get; }

		public XDocument Load()
		{
			if (File.Exists(FullFileName))
			{
				try
				{
					return XDocument.Parse(File.ReadAllText(FullFileName, mk_Encoding));
				}
				catch (XmlException)
				{
				}
			}
			return new XDocument(new XElement(ms_RootName));
		}

		public void Save(XDocument ak_Document)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FullFileName)));
			if (mi_Backups > 0 && File.Exists(FullFileName))
			{
				for (int li_Index = mi_Backups - 1; li_Index > 0; li_Index--)
				{
					if (File.Exists(FullFileName + "." + li_Index))
						File.Copy(FullFileName + "." + li_Index, FullFileName + "." + (li_Index + 1), true);
				}
				File.Copy(FullFileName, FullFileName + ".1", true);
			}
			using (var lk_Writer = XmlWriter.Create(FullFileName, new XmlWriterSettings { Encoding = mk_Encoding, Indent = true }))
				ak_Document.Save(lk_Writer);
		}
	}
}
