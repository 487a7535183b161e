namespace Dralevio.Common
{
	public static class StringExt
	{
		/// <summary>Returns the text without the given character at its end, if it ends with it.</summary>
		public static string RemoveEnd(this string as_Text, char ac_End)
		{
			return as_Text.Length > 1 && as_Text[as_Text.Length - 1] == ac_End ? as_Text.Substring(0, as_Text.Length - 1) : as_Text;
		}
	}
}
