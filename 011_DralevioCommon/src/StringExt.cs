namespace Dralevio.Common
{
	public static class StringExt
	{
		/// <summary>Returns the text without the given character at its end, if it ends with it.</summary>
		public static string RemoveEnd(this string as_Text, char ac_End)
		{
			return as_Text.Length > 1 && as_Text[as_Text.Length - 1] == ac_End ? as_Text.Substring(0, as_Text.Length - 1) : as_Text;
		}

		/// <summary>Returns the text ending with the given character: as it is, or with it appended.</summary>
		public static string EnsureEnds(this string as_Text, char ac_End)
		{
			return as_Text.Length > 0 && as_Text[as_Text.Length - 1] == ac_End ? as_Text : as_Text + ac_End;
		}

		/// <summary>Returns the text starting with the given character: as it is, or with it prepended.</summary>
		public static string EnsureStarts(this string as_Text, char ac_Start)
		{
			return as_Text.Length > 0 && as_Text[0] == ac_Start ? as_Text : ac_Start + as_Text;
		}

		/// <summary>Whether the texts are equal, ignoring case.</summary>
		public static bool EqualsCI(this string as_Text, string as_Other)
		{
			return string.Equals(as_Text, as_Other, System.StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Whether the text starts with the other, ignoring case.</summary>
		public static bool StartsWithCI(this string as_Text, string as_Start)
		{
			return as_Text.StartsWith(as_Start, System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
