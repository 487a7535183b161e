/*
 * Declares a generic shape for COM-style enumerators. Next fetches up to celt items into an array,
 * Skip and Reset move the cursor, and Clone copies it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		internal interface IEnum<T>
		{
			/// <summary>
			/// PreserveSig returns the HRESULT instead of throwing. Callers therefore see S_FALSE
			/// when fewer than celt items remained.
			/// </summary>
			[ MethodImpl( MethodImplOptions.PreserveSig ) ]
			int Next( [ In ] int celt,
			          [ Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] T[] rgelt,
			          [ Optional, DefaultParameterValue( 0 ) ] out int pceltFetched );

			void Skip( [ In ] int celt );

			void Reset();

			[ return: MarshalAs( UnmanagedType.Interface ) ]
			IEnum<T> Clone();
		}
	}
}
