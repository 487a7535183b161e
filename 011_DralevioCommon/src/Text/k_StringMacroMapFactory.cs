/*
 * Each call to Create returns a new, separate k_StringMacroMap instance.
 */
namespace Dralevio.Common.Text
{
	internal class k_StringMacroMapFactory : IStringMacroMapFactory
	{
		public IStringMacroMap Create()
		{
			return new k_StringMacroMap();
		}
	}
}
