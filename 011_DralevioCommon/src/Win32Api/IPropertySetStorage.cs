/*
 * Declares the COM interface through which a property-set storage creates, opens, deletes and
 * lists its property sets. Each set is named by a format GUID and handed back as an
 * IPropertyStorage for its values. The static IID is read from the Guid attribute, so the two
 * always agree.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		[ ComImport, Guid( "0000013A-0000-0000-C000-000000000046" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
		internal interface IPropertySetStorage
		{
			/// <summary>
			/// The methods map to vtable slots in declaration order after IUnknown's three, so
			/// reordering them would call the wrong native entry. A failing HRESULT arrives as a
			/// COMException.
			/// </summary>
			[ return: MarshalAs( UnmanagedType.Interface ) ]
			IPropertyStorage Create( [ In ] ref Guid rfmtid,
			                         [ In ] ref Guid pclsid,
			                         [ In ] int grfFlags,
			                         [ In ] STGM_Modes grfMode );

			[ return: MarshalAs( UnmanagedType.Interface ) ]
			IPropertyStorage Open( [ In ] ref Guid rfmtid,
			                       [ In ] STGM_Modes grfMode );

			void Delete( [ In ] ref Guid rfmtid );

			[ return: MarshalAs( UnmanagedType.Interface ) ]
			IEnumSTATPROPSETSTG Enum();
		}

		internal static readonly Guid IID_IPropertySetStorage = typeof( IPropertySetStorage ).GUID;
	}
}
