/*
 * Declares P/Invoke bindings to the Windows Data Protection API in Crypt32.dll, which encrypts and
 * decrypts byte buffers passed as DATA_BLOB length-and-pointer pairs.
 */
using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
	internal static class k_Crypt32Api
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DATA_BLOB
		{
			/// <summary>
			/// Byte count of the unmanaged buffer at pbData.
			/// </summary>
			public int cbData;
			public IntPtr pbData;
		}

		internal const string LibraryName = "Crypt32.dll";

		/// <summary>
		/// On failure it returns false, and SetLastError lets callers read the cause through
		/// Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern bool CryptProtectData(ref DATA_BLOB pDataIn,
			string szDataDescr,
			ref DATA_BLOB pOptionalEntropy,
			IntPtr pvReserved,
			IntPtr pPromptStruct,
			uint dwFlags,
			ref DATA_BLOB pDataOut);

		[DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern bool CryptUnprotectData(ref DATA_BLOB pDataIn,
			string szDataDescr,
			ref DATA_BLOB pOptionalEntropy,
			IntPtr pvReserved,
			IntPtr pPromptStruct,
			uint dwFlags,
			ref DATA_BLOB pDataOut);
	}
}
