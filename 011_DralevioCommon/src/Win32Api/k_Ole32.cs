/*
 * Mirrors the native property variant so that scalars and strings can be passed to property
 * storage and read back from it. FromObject chooses a constructor by exact runtime type. Each
 * constructor sets the type tag and writes its payload into the shared slot, with strings copied
 * to CoTaskMem memory that the VARIANT then owns. Value decodes the slot according to the tag.
 * Clear, or Dispose, frees any owned memory and returns the VARIANT to VT_EMPTY, and
 * k_PropVariantMarshaller relies on this between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;


namespace Dralevio.Common.Win32Api {
	partial class k_Ole32 {
		/// <summary>
		/// A count and a pointer, the widest payload of the native structure (as in VT_BLOB).
		/// </summary>
		[ StructLayout( LayoutKind.Sequential ) ]
		internal struct BLOB {
			internal int cbSize;
			internal IntPtr pBlobData;
		}

		/// <summary>
		/// The type tag at offset 0 and one overlapped payload at offset 8, as wide as a BLOB, so 16
		/// bytes in a 32-bit process and 24 in a 64-bit one; every value field below shares that slot.
		/// </summary>
		[ StructLayout( LayoutKind.Explicit ) ]
		internal struct VARIANT : IDisposable {
			/// <summary>
			/// The zero tag is VT_EMPTY, so a default VARIANT reads as null through Value and Clear
			/// leaves it alone.
			/// </summary>
			[ FieldOffset( 0 ) ] internal VarEnum vt;
			[ FieldOffset( 8 ) ] internal byte Byte;
			[ FieldOffset( 8 ) ] internal long Long;
			[ FieldOffset( 8 ) ] internal float Float;
			[ FieldOffset( 8 ) ] internal double Double;
			[ FieldOffset( 8 ) ] internal IntPtr Ptr;
			[ FieldOffset( 8 ) ] internal BLOB Blob;

			/// <summary>
			/// Matches exact types only, so a boxed enum, char or decimal falls through to the last
			/// line and yields an empty VARIANT. ak_Obj must be non-null because GetType is called
			/// on it.
			/// </summary>
			public static VARIANT FromObject( object ak_Obj, bool ab_AsUnicode ) {
				if( ak_Obj.GetType() == typeof( string ) )
					return new VARIANT( (string)ak_Obj, ab_AsUnicode );
				if( ak_Obj.GetType() == typeof( DateTime ) )
					return new VARIANT( (DateTime)ak_Obj );
				if( ak_Obj.GetType() == typeof( bool ) )
					return new VARIANT( (bool)ak_Obj );
				if( ak_Obj.GetType() == typeof( byte ) )
					return new VARIANT( (byte)ak_Obj );
				if( ak_Obj.GetType() == typeof( sbyte ) )
					return new VARIANT( (sbyte)ak_Obj );
				if( ak_Obj.GetType() == typeof( short ) )
					return new VARIANT( (short)ak_Obj );
				if( ak_Obj.GetType() == typeof( ushort ) )
					return new VARIANT( (ushort)ak_Obj );
				if( ak_Obj.GetType() == typeof( int ) )
					return new VARIANT( (int)ak_Obj );
				if( ak_Obj.GetType() == typeof( uint ) )
					return new VARIANT( (uint)ak_Obj );
				if( ak_Obj.GetType() == typeof( long ) )
					return new VARIANT( (long)ak_Obj );
				if( ak_Obj.GetType() == typeof( ulong ) )
					return new VARIANT( (ulong)ak_Obj );
				if( ak_Obj.GetType() == typeof( float ) )
					return new VARIANT( (float)ak_Obj );
				if( ak_Obj.GetType() == typeof( double ) )
					return new VARIANT( (double)ak_Obj );

				return new VARIANT();
			}

			/// <summary>
			/// C# needs every field of a struct assigned in its constructor. Because the value
			/// fields overlap, each constructor writes its payload last so that zeroing the others
			/// cannot overwrite it.
			/// </summary>
			internal VARIANT( string as_String, bool ab_AsUnicode ) {
				vt = ab_AsUnicode ? VarEnum.VT_LPWSTR : VarEnum.VT_LPSTR;
				Long = 0;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = ab_AsUnicode ? Marshal.StringToCoTaskMemUni( as_String ) : Marshal.StringToCoTaskMemAnsi( as_String );
			}

			internal VARIANT( DateTime ar_DateTime ) {
				vt = VarEnum.VT_FILETIME;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = ar_DateTime.ToFileTime();
			}

			/// <summary>
			/// True is stored as -1, the all-ones value native readers expect for VT_BOOL. Value
			/// accepts any nonzero payload as true.
			/// </summary>
			internal VARIANT( bool ab_Boolean ) {
				vt = VarEnum.VT_BOOL;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = ab_Boolean ? -1 : 0;
			}

			/// <summary>
			/// The sbyte is stored by its bit pattern: -1 becomes byte 0xFF, and Value casts it
			/// back to -1.
			/// </summary>
			internal VARIANT( sbyte ac_SByte ) {
				vt = VarEnum.VT_I1;
				Long = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Byte = (byte)ac_SByte;
			}

			internal VARIANT( byte auc_Byte ) {
				vt = VarEnum.VT_UI1;
				Long = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Byte = auc_Byte;
			}

			internal VARIANT( short aw_Int16 ) {
				vt = VarEnum.VT_I2;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = aw_Int16;
			}
			internal VARIANT( ushort aw_UInt16 ) {
				vt = VarEnum.VT_UI2;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = aw_UInt16;
			}
			internal VARIANT( int ai_Int32 ) {
				vt = VarEnum.VT_I4;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = ai_Int32;
			}
			internal VARIANT( uint aui_Int32 ) {
				vt = VarEnum.VT_UI4;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = aui_Int32;
			}
			internal VARIANT( long al_Int64 ) {
				vt = VarEnum.VT_I8;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = al_Int64;
			}
			/// <summary>
			/// The cast keeps the bit pattern in the default unchecked context. For example,
			/// ulong.MaxValue is stored as -1, and Value turns it back into ulong.MaxValue.
			/// </summary>
			internal VARIANT( ulong aul_Int64 ) {
				vt = VarEnum.VT_UI8;
				Byte = 0;
				Float = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Long = (long)aul_Int64;
			}

			internal VARIANT( float af_Float ) {
				vt = VarEnum.VT_R4;
				Long = 0;
				Byte = 0;
				Double = 0;
				Ptr = IntPtr.Zero;
				Float = af_Float;
			}
			internal VARIANT( double ad_Double ) {
				vt = VarEnum.VT_R8;
				Long = 0;
				Byte = 0;
				Float = 0;
				Ptr = IntPtr.Zero;
				Double = ad_Double;
			}

			/// <summary>
			/// Owned strings are freed here directly, while interface and storage-object tags go
			/// through VariantClear. Resetting vt makes a second Clear return early, and zeroing
			/// Long clears the first eight payload bytes.
			/// </summary>
			internal void Clear() {
				if( vt == VarEnum.VT_EMPTY )
					return;

				if( vt == VarEnum.VT_LPWSTR || vt == VarEnum.VT_LPSTR )
					Marshal.FreeCoTaskMem( Ptr );
				else if( vt == VarEnum.VT_DISPATCH || vt == VarEnum.VT_UNKNOWN || vt == VarEnum.VT_PTR || ( vt >= VarEnum.VT_STREAM && vt <= VarEnum.VT_STORED_OBJECT ) )
					k_Ole32.VariantClear( ref this );

				vt = VarEnum.VT_EMPTY;
				Long = 0;
			}

			public object Value {
				get {
					// Each narrower case keeps only the bits of its own width, so bytes left above
					// them in the slot do not change the result. For example, a VT_I2 slot whose
					// low two bytes are 0xFFFF reads as -1. Unlisted tags, VT_EMPTY among them,
					// give null.
					switch( vt ) {
						case VarEnum.VT_LPSTR:
							return Marshal.PtrToStringAnsi( Ptr );

						case VarEnum.VT_LPWSTR:
							return Marshal.PtrToStringUni( Ptr );

						case VarEnum.VT_FILETIME:
							return DateTime.FromFileTime( Long );

						case VarEnum.VT_I1:
							return (sbyte)Byte;

						case VarEnum.VT_UI1:
							return Byte;

						case VarEnum.VT_I2:
							return (short)Long;

						case VarEnum.VT_UI2:
							return (ushort)Long;

						case VarEnum.VT_I4:
							return (int)Long;

						case VarEnum.VT_UI4:
							return (uint)Long;

						case VarEnum.VT_I8:
							return Long;

						case VarEnum.VT_UI8:
							return (ulong)Long;

						case VarEnum.VT_R4:
							return Float;

						case VarEnum.VT_R8:
							return Double;

						case VarEnum.VT_BOOL:
							return Long != 0;

						default:
							return null;
					}
				}
			}

			public void Dispose() {
				Clear();
			}
		}
	}
}
