using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		/// <summary>
		/// Enumerator that IStorage.EnumElements returns; no caller steps through it yet.
		/// </summary>
		[ ComImport, Guid( "0000000D-0000-0000-C000-000000000046" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
		internal interface IEnumSTATSTG
		{
		}

		/// <summary>
		/// Enumerator that IPropertyStorage.Enum returns; no caller steps through it yet.
		/// </summary>
		[ ComImport, Guid( "00000139-0000-0000-C000-000000000046" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
		internal interface IEnumSTATPROPSTG
		{
		}
	}
}
