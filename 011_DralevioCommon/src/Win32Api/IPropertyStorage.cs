/*
 * Declares the COM interface for a single property set. Values are read, written and deleted in
 * batches described by PROPSPEC arrays. Optional string names are kept per property ID, and
 * changes are committed or reverted. Value arrays cross the boundary through
 * k_PropVariantMarshaller, which converts managed objects into a pinned VARIANT buffer. For
 * ReadMultiple it then copies the decoded results back into the caller's own array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		/// <summary>
		/// The declaration order fixes which vtable slot each method calls. Every method without
		/// PreserveSig throws a COMException on a failing HRESULT instead of returning it.
		/// </summary>
		[ ComImport, Guid( "00000138-0000-0000-C000-000000000046" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
		internal interface IPropertyStorage
		{
			/// <summary>
			/// Values pass through k_PropVariantMarshaller, whose buffer grows to the array's length.
			/// </summary>
			void ReadMultiple( [ In ] int cpspec,
			                   [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] PROPSPEC[] rgpspec,
			                   [ In, Out, MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "Dralevio.Common.Win32Api.k_Ole32+k_PropVariantMarshaller" ) ] object[] rgpropvar );

			/// <summary>
			/// Here rgpropvar is [In] only, so values go to native code and are not written back
			/// into the array. propidNameFirst is the first ID the storage may assign to properties
			/// given by name.
			/// </summary>
			void WriteMultiple( [ In ] int cpspec,
			                    [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] PROPSPEC[] rgpspec,
			                    [ In, MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "Dralevio.Common.Win32Api.k_Ole32+k_PropVariantMarshaller" ) ] object[] rgpropvar,
			                    [ In ] int propidNameFirst );

			void DeleteMultiple( [ In ] int cpspec,
			                     [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] PROPSPEC[] rgpspec );

			/// <summary>
			/// The caller's name array, as long as cpropid, is filled in place.
			/// </summary>
			void ReadPropertyNames( [ In ] int cpropid,
			                        [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] int[] rgpropid,
			                        [ In, Out, MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0 ) ] string[] rglpwstrName );

			void WritePropertyNames( [ In ] int cpropid,
			                         [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] int[] rgpropid,
			                         [ In, MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0 ) ] string[] rglpwstrName );

			void DeletePropertyNames( [ In ] int cpropid,
			                          [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] int[] rgpropid );

			void Commit( [ In ] STGC_Flags grfCommitFlags );
			void Revert();

			[ return: MarshalAs( UnmanagedType.Interface ) ]
			IEnumSTATPROPSTG Enum();

			/// <summary>
			/// All three times are passed by reference and must be supplied together. Each FILETIME
			/// holds, as two 32-bit halves, the same 100-nanosecond count that STATPROPSETSTG keeps
			/// as a long.
			/// </summary>
			void SetTimes( [ In ] ref System.Runtime.InteropServices.ComTypes.FILETIME pctime,
			               [ In ] ref System.Runtime.InteropServices.ComTypes.FILETIME patime,
			               [ In ] ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime );

			void SetClass( [ In ] ref Guid clsid );

			/// <summary>
			/// Returns this set's format ID, class ID, flags and raw times; the DateTime properties
			/// of the struct convert those times.
			/// </summary>
			void Stat( out STATPROPSETSTG pstatpsstg );
		}

		internal static readonly Guid IID_IPropertyStorage = typeof( IPropertyStorage ).GUID;
	}
}
