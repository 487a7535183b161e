/*
 * Declares the ole32 entry points that open, create and test compound files, plus the oleaut32
 * call that frees what a VARIANT holds. With UnmanagedType.Error on the return, each storage
 * function hands back its HRESULT as an int instead of throwing. Callers compare it with S_OK and
 * decide for themselves whether to raise an error. SetLastError lets them read the thread's last
 * Win32 error afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		/// <summary>
		/// Returns S_OK (0) when the file is a compound file and S_FALSE (1) when it is not, so a
		/// nonzero result alone is not a failure; negative values are errors.
		/// </summary>
		[DllImport( LibraryName, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true )]
		internal static extern int StgIsStorageFile( [ MarshalAs( UnmanagedType.LPWStr ) ] string Filename );

		[ DllImport( LibraryName, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true ) ]
		[ return: MarshalAs( UnmanagedType.Error ) ]
		internal static extern int StgOpenStorage( [ MarshalAs( UnmanagedType.LPWStr ) ] string Name,
		                                           [ MarshalAs( UnmanagedType.Interface ) ]IStorage Priority,
		                                           STGM_Modes grfMode,
		                                           IntPtr snbExclude,
		                                           int reserved,
		                                           [ MarshalAs( UnmanagedType.Interface ) ] out IStorage Stg );

		/// <summary>
		/// riid must name the interface the out parameter is typed as, IID_IPropertySetStorage,
		/// because the returned pointer is used as that interface.
		/// </summary>
		[ DllImport( LibraryName, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true ) ]
		[ return: MarshalAs( UnmanagedType.Error ) ]
		internal static extern int StgOpenStorageEx( [ MarshalAs( UnmanagedType.LPWStr ) ] string pwcsName,
		                                             STGM_Modes grfMode,
		                                             STGFMT stgfmt,
		                                             int grfAttrs,
		                                             IntPtr pStgOptions,
		                                             IntPtr pSecurityDescriptor,
		                                             ref Guid riid,
		                                             [ MarshalAs( UnmanagedType.Interface ) ] out IPropertySetStorage ppObjectOpen );

		/// <summary>
		/// Has the same shape as StgOpenStorageEx. The STGFMT value and the STGM_Modes creation
		/// flags decide the file format and whether an existing file is replaced.
		/// </summary>
		[ DllImport( LibraryName, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true ) ]
		[ return: MarshalAs( UnmanagedType.Error ) ]
		internal static extern int StgCreateStorageEx( [ MarshalAs( UnmanagedType.LPWStr ) ] string pwcsName,
		                                               STGM_Modes grfMode,
		                                               STGFMT stgfmt,
		                                               int grfAttrs,
		                                               IntPtr pStgOptions,
		                                               IntPtr pSecurityDescriptor,
		                                               ref Guid riid,
		                                               [ MarshalAs( UnmanagedType.Interface ) ] out IPropertySetStorage ppObjectOpen );

		/// <summary>
		/// mode is a plain int, so STGM_Modes values must be cast when passed.
		/// </summary>
		[ DllImport( LibraryName, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true ) ]
		[ return: MarshalAs( UnmanagedType.Error ) ]
		internal static extern int StgCreateDocfile( [ MarshalAs( UnmanagedType.LPWStr ) ] string Name,
		                                             int mode,
		                                             int reserved,
		                                             [ MarshalAs( UnmanagedType.Interface ) ] out IStorage Stg );

		/// <summary>
		/// Frees what a VARIANT owns, such as interface references, and sets its tag to VT_EMPTY.
		/// VARIANT.Clear calls it for interface and storage-object tags.
		/// </summary>
		[ DllImport( "oleaut32.dll" ) ]
		internal static extern void VariantClear( ref VARIANT Var );
	}
}
