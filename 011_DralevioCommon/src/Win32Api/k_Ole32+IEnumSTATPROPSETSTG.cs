/*
 * Declares the COM enumerator over a storage's property sets, yielding STATPROPSETSTG records in
 * batches. Next keeps its HRESULT so a loop can stop on S_FALSE. pceltFetched then tells how many
 * entries of rgelt were filled.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
	partial class k_Ole32
	{
		[ ComImport, Guid( "0000013B-0000-0000-C000-000000000046" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
		internal interface IEnumSTATPROPSETSTG
		{
			[ MethodImpl( MethodImplOptions.PreserveSig ) ]
			int Next( [ In ] int celt,
			          [ Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] STATPROPSETSTG[] rgelt,
			          [ Optional, DefaultParameterValue( 0 ) ] out int pceltFetched );

			void Skip( [ In ] int celt );

			void Reset();

			[ return: MarshalAs( UnmanagedType.Interface ) ]
			IEnumSTATPROPSETSTG Clone();
		}
	}
}
