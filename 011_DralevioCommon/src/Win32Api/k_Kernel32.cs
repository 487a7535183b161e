using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
	/// <summary>
	/// kernel32 declarations used by the handle wrappers and the OLE helpers.
	/// </summary>
	internal static class k_Kernel32
	{
		internal static readonly IntPtr InvalidHandle = new IntPtr( -1 );

		private const int ERROR_FILE_NOT_FOUND = 2;
		private const int ERROR_PATH_NOT_FOUND = 3;
		private const int ERROR_ACCESS_DENIED = 5;
		private const int ERROR_NOT_ENOUGH_MEMORY = 8;
		private const int ERROR_OUTOFMEMORY = 14;
		private const int ERROR_INVALID_PARAMETER = 87;

		[ DllImport( "kernel32.dll", SetLastError = true ) ]
		[ return: MarshalAs( UnmanagedType.Bool ) ]
		internal static extern bool CloseHandle( IntPtr ak_Handle );

		/// <summary>
		/// Maps the Win32 error codes that have a matching .NET exception onto it; any other code
		/// stays a Win32Exception.
		/// </summary>
		internal static Exception ConvertException( Win32Exception ak_Ex ) {
			switch( ak_Ex.NativeErrorCode )
			{
				case ERROR_FILE_NOT_FOUND:
					return new FileNotFoundException( ak_Ex.Message, ak_Ex );
				case ERROR_PATH_NOT_FOUND:
					return new DirectoryNotFoundException( ak_Ex.Message, ak_Ex );
				case ERROR_ACCESS_DENIED:
					return new UnauthorizedAccessException( ak_Ex.Message, ak_Ex );
				case ERROR_NOT_ENOUGH_MEMORY:
				case ERROR_OUTOFMEMORY:
					return new OutOfMemoryException( ak_Ex.Message, ak_Ex );
				case ERROR_INVALID_PARAMETER:
					return new ArgumentException( ak_Ex.Message, ak_Ex );
				default:
					return ak_Ex;
			}
		}
	}
}
