/*
 * Holds the record a storage returns about itself or about an element it lists: name, kind, size,
 * times, open mode and class. The raw file-time fields are exposed as local DateTime values.
 * Equality goes by name so that records can be matched and hashed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		/// <summary>
		/// Sequential layout places the fields as native code does for 4- and 8-byte pointers alike.
		/// </summary>
		[ ComVisible( false ) ]
		[ StructLayout( LayoutKind.Sequential ) ]
		internal struct STATSTG
		{
			[ MarshalAs( UnmanagedType.LPWStr ) ]
			internal string m_Name;                            /* STATSTG::pwcsName */

			internal STGTY m_Type;                             /* STATSTG::type */

			internal long m_Size;                              /* STATSTG::cbSize */

			internal long m_mtime;                             /* STATSTG::mtime */

			internal long m_ctime;                             /* STATSTG::ctime */

			internal long m_atime;                             /* STATSTG::atime */

			internal STGM_Modes m_Mode;                        /* STATSTG::grfMode */

			private LOCKTYPE m_LocksSupported;                 /* STATSTG::grfLocksSupported */

			private Guid m_Clsid;                              /* STATSTG::clsid */

			private int m_StateBits;                           /* STATSTG::grfStateBits */

			private int m_Reserved;                            /* STATSTG::reserved */

			/// <summary>
			/// DateTime.FromFileTime turns the 100-nanosecond count into local time.
			/// </summary>
			public DateTime CreationTime { get { return DateTime.FromFileTime( m_ctime ); } }
			public DateTime LastModifiedTime { get { return DateTime.FromFileTime( m_mtime ); } }
			public DateTime LastAccessTime { get { return DateTime.FromFileTime( m_atime ); } }

			/// <summary>
			/// Names compare ordinally and case-sensitively, while the hash upper-cases the name.
			/// Names equal under this test therefore always hash equal, and m_Name must be non-null
			/// for hashing.
			/// </summary>
			public override bool Equals( object ak_Obj ) {
				return ak_Obj is STATSTG && ( (STATSTG)ak_Obj ).m_Name == m_Name;
			}

			public override int GetHashCode() {
				return m_Name.ToUpper().GetHashCode();
			}
		}
	}
}
