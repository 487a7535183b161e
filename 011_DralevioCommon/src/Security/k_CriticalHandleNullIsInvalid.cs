using System;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Dralevio.Common.Win32Api;
using Microsoft.Win32.SafeHandles;

namespace Dralevio.Common.Security
{
	/// <summary>
	/// Owns an OS handle where only zero counts as invalid, so ReleaseHandle closes any nonzero
	/// value through CloseHandle.
	/// </summary>
	public class k_CriticalHandleNullIsInvalid : CriticalHandle
	{
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public k_CriticalHandleNullIsInvalid() : base(IntPtr.Zero)
        {
            // NOTE: CriticalHandle sets the state of the handle to Invalid
            // for you during the constructor. You must provide for a means
            // to set the state correctly when the handle has been allocated.
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public k_CriticalHandleNullIsInvalid(IntPtr ar_Handle) : base(ar_Handle)
        {
            // Rejects both zero and the kernel invalid-handle value, although IsInvalid treats
            // only zero as invalid.
            if (ar_Handle == IntPtr.Zero || ar_Handle == k_Kernel32.InvalidHandle)
            {
                throw new ArgumentException("Invalid handle pointer", "ar_Handle");
            }
        }

		/// <summary>
		/// Returns marshalled handle
		/// </summary>
		public IntPtr Handle 
		{
			get { return handle; }
		}

		public override bool IsInvalid
		{
			get { return (handle == IntPtr.Zero) ? true : false; }
		}

		/// <summary>
		/// Must be overriden to become concrete
		/// </summary>
		protected override bool ReleaseHandle()
		{
			// A zero handle owns nothing, so release reports success without calling the OS.
			if (IsInvalid)
			{
				return true;
			}
			// Returns the CloseHandle result, so a failed close reports a failed release to the
			// runtime.
			return k_Kernel32.CloseHandle(handle);
		}


	}
}
