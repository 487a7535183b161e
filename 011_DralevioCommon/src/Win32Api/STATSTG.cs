using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		/// <summary>
		/// The fixed offsets assume 4-byte pointers, so this layout only fits a 32-bit process.
		/// </summary>
		[ ComVisible( false ) ]
		[ StructLayout( LayoutKind.Explicit ) ]
		internal struct STATSTG
		{
			[ FieldOffset(  0 ) ]
			[ MarshalAs( UnmanagedType.LPWStr ) ]
			internal string m_Name;                            /* STATSTG::pwcsName */

			[ FieldOffset(  4 ) ]
			internal STGTY m_Type;                             /* STATSTG::type */

			[ FieldOffset(  8 ) ]
			internal long m_Size;                              /* STATSTG::cbSize */

			[ FieldOffset(  16 ) ]
			internal long m_mtime;                             /* STATSTG::mtime */

			[ FieldOffset( 24 ) ]
			internal long m_ctime;                             /* STATSTG::ctime */

			[ FieldOffset( 32 ) ]
			internal long m_atime;                             /* STATSTG::atime */

			[ FieldOffset( 40 ) ]
			internal STGM_Modes m_Mode;                        /* STATSTG::grfMode */

			[ FieldOffset( 44 ) ]
			private LOCKTYPE m_LocksSupported;                 /* STATSTG::grfLocksSupported */

			[ FieldOffset( 48 ) ]
			private Guid m_Clsid;                              /* STATSTG::clsid */

			[ FieldOffset( 52 ) ]
			private int m_StateBits;                           /* STATSTG::grfStateBits */

			[ FieldOffset( 56 ) ]
			private int m_Reserved;                            /* STATSTG::reserved */

			public DateTime CreationTime { get { return DateTime.FromFileTime( m_ctime ); } }
			public DateTime LastModifiedTime { get { return DateTime.FromFileTime( m_mtime ); } }
			public DateTime LastAccessTime { get { return DateTime.FromFileTime( m_atime ); } }

			public override bool Equals( object ak_Obj ) {
				// Names are compared case-sensitively, yet the hash uses the upper-cased name.
				return ak_Obj is STATSTG && ( (STATSTG)ak_Obj ).m_Name == m_Name;
			}

			public override int GetHashCode() {
				return m_Name.ToUpper().GetHashCode();
			}
		}
	}
}
