/*
 * Declares the COM interface of a structured-storage container, a node holding named streams and
 * child storages. Its elements can be created, opened, copied, moved, renamed, destroyed and
 * listed, and changes are committed or reverted. CreateStorage and OpenStorage return IStorage
 * again, so a caller walks a tree by chaining these calls. Most reserved arguments carry C#
 * defaults of zero so calls can leave them out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		[ ComImport, Guid( "0000000b-0000-0000-C000-000000000046" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
		internal interface IStorage
		{
			[return: MarshalAs( UnmanagedType.Interface )]
			IStream CreateStream( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string Name,
			                      [ In ] STGM_Modes grfMode,
			                      [ In ] int reserved1 = 0,
			                      [ In ] int reserved2 = 0 );
			
			/// <summary>
			/// Unlike in CreateStream, reserved1 sits before grfMode to match the native parameter
			/// order. An optional parameter cannot precede a required one, so callers must pass it,
			/// normally 0.
			/// </summary>
			[return: MarshalAs( UnmanagedType.Interface )]
			IStream OpenStream( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string Name,
			                    [ In ] int reserved1,
			                    [ In ] STGM_Modes grfMode,
			                    [ In ] int reserved2 = 0 );
			
			[return: MarshalAs( UnmanagedType.Interface )]
			IStorage CreateStorage( [ In, MarshalAs( UnmanagedType.LPWStr )] string Name,
			                        [ In ] STGM_Modes grfMode,
			                        [ In ] int reserved1 = 0,
			                        [ In ] int reserved2 = 0 );
			
			[return: MarshalAs( UnmanagedType.Interface )]
			IStorage OpenStorage( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string Name,
			                      [ In, MarshalAs( UnmanagedType.Interface ) ] IStorage pstgPriority,
			                      [ In ] STGM_Modes grfMode,
			                      [ In ] IntPtr snbExclude,
			                      [ In ] int reserved = 0 );
			
			/// <summary>
			/// SizeParamIndex = 0 makes ciidExclude the number of entries marshalled from
			/// rgiidExclude, so the count and the array length must agree.
			/// </summary>
			void CopyTo( [ In ] int ciidExclude,
			             [ In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] Guid[] rgiidExclude,
			             [ In ] IntPtr snbExclude,
			             [ In, MarshalAs( UnmanagedType.Interface ) ] IStorage pstgDest );
			
			void MoveElementTo( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string Name,
			                    [ In, MarshalAs( UnmanagedType.Interface ) ] IStorage pstgDest,
			                    [ In, MarshalAs( UnmanagedType.LPWStr ) ] string pwcsNewName,
			                    [ In ] int grfFlags );
			
			void Commit( [ In ] STGC_Flags grfCommitFlags );
			
			void Revert();
			
			[return: MarshalAs( UnmanagedType.Interface )]
			IEnumSTATSTG EnumElements( [ In ] int reserved1 = 0,
			                           [ In ] IntPtr reserved2 = default( IntPtr ),
			                           [ In ] int reserved3 = 0 );
			
			void DestroyElement( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string Name );
			
			void RenameElement( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string OldName,
			                    [ In, MarshalAs( UnmanagedType.LPWStr ) ] string NewName );
			
			/// <summary>
			/// The three times are raw 64-bit file-time counts passed by reference, the same form
			/// STATSTG keeps in m_ctime, m_atime and m_mtime.
			/// </summary>
			void SetElementTimes( [ In, MarshalAs( UnmanagedType.LPWStr ) ] string Name,
			                      [ In ] ref long pctime,
			                      [ In ] ref long patime,
			                      [ In ] ref long pmtime );
			
			void SetClass( [ In ] ref Guid clsid );
			
			void SetStateBits( [ In ] int grfStateBits,
			                   [ In ] int grfMask );
			
			/// <summary>
			/// With STATFLAG.NoName no name is returned and STATSTG.m_Name stays null; the hash of
			/// STATSTG needs a name.
			/// </summary>
			void Stat( out STATSTG pstatstg,
			           [ In ] STATFLAG grfStatFlag );
		}

		internal static readonly Guid IID_IStorage = typeof( IStorage ).GUID;
	}
}
