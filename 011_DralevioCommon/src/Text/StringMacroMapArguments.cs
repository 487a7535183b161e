/*
 * Declares XML-serializable settings for a string macro map. k_StringMacroMapArguments holds an
 * environment-expansion flag, a Resolvers array of k_StringMacroResolverArgument items and one
 * nested k_StringMacroSubstitutionArguments. That nested object carries a configuration name and
 * path as XML attributes, plus an array of Substitution items. Both root types use the same XML
 * namespace.
 */
using System.Xml.Serialization;
using Dralevio.Configuration;

namespace Dralevio.Common.Text
{
	[ConfigurationElement]
	[XmlRootAttribute ("Substitutions", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
	public class k_StringMacroSubstitutionArguments
	{
		[XmlAttribute] public string ConfigurationName;
		[XmlAttribute] public string ConfigurationPath;

		private k_StringMacroSubstitutionArgument[] mk_Substitutions;
		/// <summary>
		/// Serialized as a Substitutions element that wraps one Substitution element per array
		/// item.
		/// </summary>
		[ConfigurationProperty]
		[XmlArrayAttribute ("Substitutions")]
		[XmlArrayItemAttribute ("Substitution")]
		[ConfigurationListAttribute ("Substitution")]
		public k_StringMacroSubstitutionArgument[] Substitutions
		{
			get { return mk_Substitutions; }
			set { mk_Substitutions = value; }
		}
	}

	[XmlRootAttribute("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
	public class k_StringMacroMapArguments
	{
		[XmlElementAttribute]
		public bool ExpandEnvironment;

		[XmlArrayAttribute ("Resolvers")]
		[XmlArrayItemAttribute ("Resolver")]
		public k_StringMacroResolverArgument[] Resolvers;

		public k_StringMacroSubstitutionArguments mk_Substitutions;
		[XmlElement]
		[ConfigurationProperty]
		public k_StringMacroSubstitutionArguments Substitutions
		{
			get { return mk_Substitutions; }
			set { mk_Substitutions = value; }
		}
	}
		
}
