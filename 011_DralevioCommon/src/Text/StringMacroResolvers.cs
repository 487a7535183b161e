using Configuration=Dralevio.Configuration;
using Dralevio.Common.Text;

namespace Dralevio.Common.Text
{
	/// <summary>
	/// DelegateMacroResolver is a wrapper for StringMacroResolver delegate functions.
	/// </summary>
    internal class k_DelegateMacroResolver : IStringMacroResolver
	{
		private readonly StringMacroResolver mk_Resolver;
		private readonly bool mb_Generalizable;


		/// <summary>
		/// Create via a delegate and a boolean value that reflects whether or not
		/// the resolver is generalizable.
		/// </summary>
		public k_DelegateMacroResolver(StringMacroResolver ak_Resolver, bool ab_Generalizable)
		{
			mk_Resolver = ak_Resolver;
			mb_Generalizable = ab_Generalizable;
		}

		public bool IsGeneralizable
		{
			get { return mb_Generalizable; }
		}

		public bool Resolve(string as_Name, string as_Parameter, out string as_Value)
		{
			// A null delegate throws here rather than returning false.
			return mk_Resolver (as_Name, as_Parameter, out as_Value);
		}
	}

	/// <summary>
	/// StaticMacroResolver resolves to a static string value regardless of the specified macro parameter.
	/// </summary>
	internal class k_StaticMacroResolver : IStringMacroResolver
	{
		private string ms_Value;
		private bool mb_Generalizable;


		/// <summary>
		/// Create with a specific static value, and whether or not to consider the resolver generalizable.
		/// </summary>
		public k_StaticMacroResolver(string as_Value, bool ab_Generalizable)
		{
			ms_Value = as_Value;
			mb_Generalizable = ab_Generalizable;
		}

		public bool IsGeneralizable
		{
			get { return mb_Generalizable; }
		}

		/// <summary>
		/// Always succeeds with the same value, whatever the name or parameter.
		/// </summary>
		public bool Resolve(string as_Name, string as_Parameter, out string as_Value)
		{
			as_Value = ms_Value;
			return true;
		}
	}

    /// <summary>
    /// k_StringTableMacroResolver allows macro lookups to resolve against a generic lookup interface, IStringTable.
    /// </summary>
    public class k_StringTableMacroResolver : IStringMacroResolver
    {
        private readonly IStringTable mk_StringTable;

        public k_StringTableMacroResolver(IStringTable ak_StringTable)
        {
            mk_StringTable = ak_StringTable;
        }

        public bool IsGeneralizable
        {
            get { return false; }
        }

        /// <summary>
        /// A parameter that parses as an invariant integer, including forms like "1,000", is
        /// treated as a string id in the active LCID; anything else is looked up by name.
        /// </summary>
        public bool Resolve(string as_Name, string as_Parameter, out string as_Value)
        {
            int li_StringId;
            return int.TryParse (as_Parameter, System.Globalization.NumberStyles.Number,
                System.Globalization.NumberFormatInfo.InvariantInfo, out li_StringId) ?
                    mk_StringTable.TryLoad(li_StringId, mk_StringTable.ActiveLcid, out as_Value) :
                    mk_StringTable.TryLoad (as_Parameter, out as_Value);
        }
    }

	public class k_NameStringTableMacroResolver : IStringMacroResolver
	{
		private readonly IStringTable mk_StringTable;


		public k_NameStringTableMacroResolver(IStringTable ak_StringTable)
		{
			mk_StringTable = ak_StringTable;
		}

		public bool IsGeneralizable
		{
			get { return false; }
		}

		/// <summary>
		/// Always reports success, whatever Load returns for an unknown name.
		/// </summary>
		public bool Resolve(string as_Name, string as_Parameter, out string as_Value)
		{
			as_Value = mk_StringTable.Load (as_Parameter);
			return true;
		}
	}
}
