using System.Collections.Generic;
using System.Globalization;

namespace Dralevio.Common
{
	/// <summary>Typed reads of text values (such as a job's arguments) by key.</summary>
	public static class DictionaryExt
	{
		public static bool TryGetValue(this IDictionary<string, string> ak_Values, string as_Key, out int ai_Value)
		{
			ai_Value = 0;
			return ak_Values.TryGetValue(as_Key, out string ls_Value) && int.TryParse(ls_Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ai_Value);
		}

		public static bool TryGetValue(this IDictionary<string, string> ak_Values, string as_Key, out bool ab_Value)
		{
			ab_Value = false;
			return ak_Values.TryGetValue(as_Key, out string ls_Value) && bool.TryParse(ls_Value, out ab_Value);
		}

		/// <summary>The value as a number, or null if there is none or it is no number.</summary>
		public static long? GetNInt64Value(this IDictionary<string, string> ak_Values, string as_Key)
		{
			return ak_Values.TryGetValue(as_Key, out string ls_Value) && long.TryParse(ls_Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ll_Value) ? ll_Value : (long?)null;
		}
	}
}
