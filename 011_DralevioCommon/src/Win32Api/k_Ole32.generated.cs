/*
 * Collects the ole32 constants, flag enums and structures that the storage interfaces use, plus
 * helpers that split HRESULTs and map storage errors to .NET exceptions. PROPSPEC names a property
 * by ID or by a string it owns. STATPROPSTG and STATPROPSETSTG describe properties and sets.
 * k_PropVariantMarshaller converts object arrays into a pinned VARIANT buffer for IPropertyStorage
 * calls. It keeps the current call's array between its methods, so on one thread a call's
 * marshalling, copy-back and cleanup must finish before the next call begins.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		internal const string LibraryName = "ole32.dll";

		internal const int STG_E_INVALIDPARAMETER = unchecked( (int)0x80030057 );
		internal const int STG_E_ACCESSDENIED = unchecked( (int)0x80030005 );

		/// <summary>
		/// Sets the severity bit plus facility 7; OR-ing a Win32 code into the low 16 bits gives
		/// its HRESULT.
		/// </summary>
		internal const int WIN32_FACILITY_MASK = unchecked( (int)0x80070000 );
		internal const int S_OK = 0;
		internal const int S_FALSE = 1;

		/// <summary>
		/// Zero and negative inputs pass through unchanged. A positive code keeps its low 16 bits,
		/// so 5 becomes 0x80070005.
		/// </summary>
		internal static int HRESULT_FROM_WIN32( int ai_ErrorCode ) {
			if( ai_ErrorCode <= 0 )
				return ai_ErrorCode;

			return ( ai_ErrorCode & 0xffff ) | WIN32_FACILITY_MASK;
		}

		internal static int HRESULT_CODE( int ai_HResult ) {
			return ai_HResult & 0xffff;
		}

		/// <summary>
		/// The shift is arithmetic, so the mask drops the copied sign bits. For example, 0x80070005
		/// shifts to 0xFFFF8007 and masks to 7.
		/// </summary>
		internal static int HRESULT_FACILITY( int ai_HResult ) {
			return ( ai_HResult >> 16 ) & 0x1fff;
		}
		/// <summary>
		/// Win32-facility errors are rebuilt as a Win32Exception from the low 16-bit code and
		/// passed to k_Kernel32.ConvertException. STG_E_ACCESSDENIED is in facility 3, so it misses
		/// that branch and becomes UnauthorizedAccessException with the original as its inner
		/// exception. Anything else is returned unchanged.
		/// </summary>
		internal static Exception ConvertException( System.Runtime.InteropServices.COMException ak_Ex ) {
			if( HRESULT_FACILITY( ak_Ex.ErrorCode ) == 7 )
				return k_Kernel32.ConvertException( new Win32Exception( HRESULT_CODE( ak_Ex.ErrorCode ), ak_Ex.Message ) );

			switch( ak_Ex.ErrorCode )
			{
				case STG_E_ACCESSDENIED:
					return new UnauthorizedAccessException( ak_Ex.Message, ak_Ex );

				default:
					return ak_Ex;
			}
		}

		/* Property set storage flags */
		[ Flags ]
		internal enum PROPSETFLAG
		{
			Default = 0x00000000, /* PROPSETFLAG_DEFAULT */
			NonSimple = 0x00000001, /* PROPSETFLAG_NONSIMPLE */
			ANSI = 0x00000002, /* PROPSETFLAG_ANSI */
			Unbuffered = 0x00000004, /* PROPSETFLAG_UNBUFFERED */
			CaseSensitive = 0x00000008, /* PROPSETFLAG_CASE_SENSITIVE */
		}

		/* Flags for IPropertyStorage::Commit */
		[ Flags ]
		internal enum STGC_Flags
		{
			Default = 0, /* STGC_DEFAULT */
			Overwrite = 1 << 0, /* STGC_OVERWRITE */
			OnlyIfCurrent = 1 << 1, /* STGC_ONLYIFCURRENT */
			DangeroslyCommitMerelyToDiskCache = 1 << 2, /* STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE */
			Consolidate = 1 << 3, /* STGC_CONSOLIDATE */
		}

		/* Flags for storage stat calls */
		[ Flags ]
		internal enum STATFLAG
		{
			Default = 0, /* STATFLAG_DEFAULT */
			NoName = 1 << 0, /* STATFLAG_NONAME */
			NoOpen = 1 << 1, /* STATFLAG_NOOPEN */
		}

		/* Flags for storage persistence */
		[ Flags ]
		internal enum STGM_Modes
		{
			/// <summary>
			/// FailIfThere, ModeDirect and AccessRead are all zero. OR-ing them changes nothing and
			/// HasFlag on them is always true, so they mean only the absence of Create,
			/// ModeTransacted and write access.
			/// </summary>
			FailIfThere = 0x00000000, /* STGM_FAILIFTHERE */

			ModeDirect = 0x00000000, /* STGM_DIRECT */
			AccessRead = 0x00000000, /* STGM_READ */

			AccessWrite = 0x00000001, /* STGM_WRITE */
			AccessReadWrite = 0x00000002, /* STGM_READWRITE */

			/// <summary>
			/// The share values are not independent bits: ShareDenyRead (0x30) equals
			/// ShareExclusive | ShareDenyWrite, so only one share value should be set at a time.
			/// </summary>
			ShareExclusive = 0x00000010, /* STGM_SHARE_EXCLUSIVE */
			ShareDenyWrite = 0x00000020, /* STGM_SHARE_DENY_WRITE */
			ShareDenyRead = 0x00000030, /* STGM_SHARE_DENY_READ */
			ShareDenyNone = 0x00000040, /* STGM_SHARE_DENY_NONE */

			Create = 0x00001000, /* STGM_CREATE */

			ModeTransacted = 0x00010000, /* STGM_TRANSACTED */
			Convert = 0x00020000, /* STGM_CONVERT */
			Priority = 0x00040000, /* STGM_PRIORITY */
			NoScratch = 0x00100000, /* STGM_NOSCRATCH */
			NoSnapShot = 0x00200000, /* STGM_NOSNAPSHOT */
			Direct_SWMR = 0x00400000, /* STGM_DIRECT_SWMR */
			DeleteOnRelease = 0x04000000, /* STGM_DELETEONRELEASE */
			ModeSimple = 0x08000000, /* STGM_SIMPLE */
		}

		/* File storage formats */
		internal enum STGFMT
		{
			STGFMT_STORAGE = 0, /* STGFMT_STORAGE */
			STGFMT_FILE = 3, /* STGFMT_FILE */
			STGFMT_ANY = 4, /* STGFMT_ANY */
			STGFMT_DOCFILE = 5, /* STGFMT_DOCFILE */
		}

		internal enum STGTY
		{
			Storage = 1, /* STGTY_STORAGE */
			Stream = 2, /* STGTY_STREAM */
			LockBytes = 3, /* STGTY_LOCKBYTES */
			Property = 4, /* STGTY_PROPERTY */
		}

		/* Lock types for region locking */
		[ Flags ]
		internal enum LOCKTYPE
		{
			Write = 0x00000001, /* LOCK_WRITE */
			Exclusive = 0x00000002, /* LOCK_EXCLUSIVE */
			OnlyOnce = 0x00000004, /* LOCK_ONLYONCE */
		}

		/* Kinds of property specifiers */
		internal enum PRPSPEC
		{
			/// <summary>
			/// PRSPEC_INVALID marks a PROPSPEC whose string Dispose has already freed.
			/// </summary>
			PRSPEC_INVALID = -1,
			PRSPEC_LPWSTR = 0,
			PRSPEC_PROPID = 1,
		}

		/* Structure for legacy enumerator of property sets */
		[ ComVisible( false ) ]
		[ StructLayout( LayoutKind.Sequential, Pack = 4 ) ]
		internal struct STATPROPSETSTG {
			/// <summary>
			/// Field order and sizes match the native structure: two GUIDs, the flags, then three
			/// 8-byte file times, which follow the flags unpadded as the native FILETIMEs do.
			/// </summary>
			public Guid FmtID; /* STATPROPSETSTG::fmtid */
			public Guid ClsID; /* STATPROPSETSTG::clsid */
			public PROPSETFLAG Flags; /* STATPROPSETSTG::grfFlags */
			public long mtime;
			public long ctime;
			public long atime;

			public DateTime CreationTime {
				get { return DateTime.FromFileTime( ctime ); }
				set { ctime = value.ToFileTime(); }
			}

			public DateTime LastModifiedTime {
				get { return DateTime.FromFileTime( mtime ); }
				set { mtime = value.ToFileTime(); }
			}

			public DateTime LastAccessTime {
				get { return DateTime.FromFileTime( atime ); }
				set { atime = value.ToFileTime(); }
			}

			/// <summary>
			/// Matches another STATPROPSETSTG by format ID. It also matches a bare boxed Guid equal
			/// to FmtID, since Guid.Equals(object) accepts one.
			/// </summary>
			public override bool Equals( object objA ) {
				if( objA is STATPROPSETSTG )
					return FmtID.Equals( ( (STATPROPSETSTG)objA ).FmtID );

				return FmtID.Equals( objA );
			}

			public override int GetHashCode() {
				return FmtID.GetHashCode();
			}
		}

		/* Structure for stat call in property storage */
		[ ComVisible( false ) ]
		[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode ) ]
		public struct STATPROPSTG {
			[ MarshalAs( UnmanagedType.LPWStr ) ]
			internal string PropName; /* STATPROPSTG::lpwstrName */

			internal int PropID; /* STATPROPSTG::propid */

			internal short VariantType; /* STATPROPSTG::vt */

			/// <summary>
			/// Equality is decided by comparing objA's hash with the hash of Name, so objA must be
			/// non-null.
			/// </summary>
			public override bool Equals( object objA ) {
				return objA.GetHashCode() == GetHashCode();
			}

			public override int GetHashCode() {
				return Name.GetHashCode();
			}

			/// <summary>
			/// Unnamed properties get a name built from the ID in invariant digits, so PropID 2
			/// gives "#2" and Name is never null.
			/// </summary>
			public string Name { get { return ( PropName != null ) ? PropName : "#" + PropID.ToString( NumberFormatInfo.InvariantInfo ); } }
			public VarEnum Type { get { return (VarEnum)VariantType; } }
		}

		[ ComVisible( false ) ]
		[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode ) ]
		internal struct PROPSPEC : IDisposable {
			public PRPSPEC ulKind; /* PROPSPEC::ulKind */

			public IntPtr Name_Or_ID; /* PROPSPEC::propid or lpwstr */

			/// <summary>
			/// The ID is widened into the pointer-sized union slot, where native code reads the
			/// property ID from its first four bytes.
			/// </summary>
			internal PROPSPEC( int ai_Id ) {
				ulKind = PRPSPEC.PRSPEC_PROPID;
				Name_Or_ID = new IntPtr( ai_Id );
			}

			/// <summary>
			/// The name is copied into CoTaskMem memory that this PROPSPEC owns until Dispose.
			/// </summary>
			internal PROPSPEC( string as_Name ) {
				ulKind = PRPSPEC.PRSPEC_LPWSTR;
				Name_Or_ID = Marshal.StringToCoTaskMemUni( as_Name );
			}

			/// <summary>
			/// Only string specs own memory. After freeing, the kind becomes PRSPEC_INVALID and the
			/// pointer is zeroed, so a second Dispose on the same copy does nothing.
			/// </summary>
			public void Dispose() {
				if( ulKind == PRPSPEC.PRSPEC_LPWSTR && Name_Or_ID != IntPtr.Zero ) {
					Marshal.FreeCoTaskMem( Name_Or_ID );
					ulKind = PRPSPEC.PRSPEC_INVALID;
					Name_Or_ID = IntPtr.Zero;
				}
			}
		}

		internal class k_PropVariantMarshaller : ICustomMarshaler, IDisposable
		{
			/// <summary>
			/// A [ThreadStatic] initializer runs only on the thread that first initializes the
			/// type. Other threads start with null, and GetInstance creates an instance for each of
			/// them, so every thread has its own buffer.
			/// </summary>
			[ ThreadStatic ]
			private static k_PropVariantMarshaller mk_Instance = new k_PropVariantMarshaller();

			/// <summary>
			/// This pinned buffer is handed to native code; only its first mk_ManagedValues.Length
			/// entries belong to the current call.
			/// </summary>
			private VARIANT[] mk_UnmanagedValues;
			private GCHandle mr_Handle;
			private IntPtr mr_PinnedAddr;

			/// <summary>
			/// Holds the object array of the call in progress. MarshalManagedToNative sets it,
			/// MarshalNativeToManaged writes into it, and either cleanup method releases it.
			/// </summary>
			private object[] mk_ManagedValues = null;

			public k_PropVariantMarshaller() {
				// The buffer starts at 32 entries and is pinned, so its address stays valid for
				// native writes.
				mk_UnmanagedValues = new VARIANT[ 32 ];
				mr_Handle = GCHandle.Alloc( mk_UnmanagedValues, GCHandleType.Pinned );
				mr_PinnedAddr = Marshal.UnsafeAddrOfPinnedArrayElement( mk_UnmanagedValues, 0 );
			}

			public static ICustomMarshaler GetInstance( string as_Param ) {
				if( mk_Instance == null )
					mk_Instance = new k_PropVariantMarshaller();

				return mk_Instance;
			}

			/// <summary>
			/// Only drops the array reference. CleanUpNativeData, which clears the VARIANT entries,
			/// returns early once this has run.
			/// </summary>
			public void CleanUpManagedData( object ManagedObj ) {
				mk_ManagedValues = null;
			}

			/// <summary>
			/// Clears one VARIANT per managed entry, freeing strings the conversion allocated.
			/// After a three-element call, entries 0 to 2 are back at VT_EMPTY.
			/// </summary>
			public void CleanUpNativeData( IntPtr pNativeData ) {
				if( mk_ManagedValues == null )
					return;

				for( int i = 0; i != mk_ManagedValues.Length; i++ )
					mk_UnmanagedValues[ i ].Clear();

				mk_ManagedValues = null;
			}

			public int GetNativeDataSize() {
				// Reports the whole buffer.
				return Marshal.SizeOf( mk_UnmanagedValues );
			}

			public IntPtr MarshalManagedToNative( object ak_ManagedObj ) {
				// The pinned buffer grows to the array's length, and the array's values are
				// converted into it; null entries stay empty.
				mk_ManagedValues = ak_ManagedObj as object[];
				// A non-array argument leaves mk_ManagedValues null, so the other methods do
				// nothing for this call.
				if( mk_ManagedValues == null )
					return mr_PinnedAddr;

				// The old pin is freed before the larger array is pinned, so the buffer only ever
				// grows. For example, a 40-element array replaces the 32-entry buffer with a
				// 40-entry one, and later calls of up to 40 elements reuse it.
				if( mk_ManagedValues.Length > mk_UnmanagedValues.Length ) {
					mr_Handle.Free();
					mk_UnmanagedValues = new VARIANT[ mk_ManagedValues.Length ];
					mr_Handle = GCHandle.Alloc( mk_UnmanagedValues, GCHandleType.Pinned );
					mr_PinnedAddr = Marshal.UnsafeAddrOfPinnedArrayElement( mk_UnmanagedValues, 0 );
				}

				for( int i = 0; i != mk_ManagedValues.Length; i++ )
					if( mk_ManagedValues[ i ] != null )
						mk_UnmanagedValues[ i ] = VARIANT.FromObject( mk_ManagedValues[ i ], true );

				return mr_PinnedAddr;
			}

			/// <summary>
			/// Copies each decoded Value back into the caller's array, which is how ReadMultiple
			/// results arrive in place; the method itself returns null.
			/// </summary>
			public object MarshalNativeToManaged( IntPtr ar_NativeData ) {
				if( mk_ManagedValues == null )
					return null;

				for( int i = 0; i != mk_ManagedValues.Length; i++ )
					mk_ManagedValues[ i ] = mk_UnmanagedValues[ i ].Value;

				return null;
			}

			/// <summary>
			/// Releases the pin and clears the cached address of the buffer.
			/// </summary>
			public void Dispose() {
				if( mr_Handle.IsAllocated ) {
					mr_Handle.Free();
					mr_PinnedAddr = IntPtr.Zero;
				}
			}
		}
	}
}
