/*
 * Wraps a native handle as a CriticalHandle whose zero value counts as invalid, and closes it
 * through CloseHandle when it is released. The parameterless constructor starts at zero, so a
 * subclass can set the handle field later. The other constructor refuses both zero and
 * InvalidHandle up front. Release skips the close call while the handle is invalid.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Security
{
    // ----------------------------------------------------------------------
    public class CriticalHandleNullIsInvalid : CriticalHandle
    {

        // ------------------------------------------------------------------
        public static explicit operator IntPtr(CriticalHandleNullIsInvalid handle)
        {
            // Hands out the raw value without giving up ownership; this wrapper still closes it
            // when released.
            return (handle.handle);
        }
        
        // ------------------------------------------------------------------
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public CriticalHandleNullIsInvalid()
            : base(IntPtr.Zero)
        { ;}

        // ------------------------------------------------------------------
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        public CriticalHandleNullIsInvalid(IntPtr handle)
            : base(handle)
        {
            if ( handle == IntPtr.Zero || handle == k_Kernel32.InvalidHandle )
            {
                throw new ArgumentException("Invalid handle", "handle");
            }
        }
        
        // --------------------------------------------------------------
        public IntPtr Handle
        {
            get { return handle; }
        }

        // --------------------------------------------------------------
        public override bool IsInvalid
        {
            get { return handle.ToInt32() == 0; }
        }


        // --------------------------------------------------------------
        protected override bool ReleaseHandle()
        {
            // Returning true for an invalid handle lets release succeed without passing zero to
            // CloseHandle.
            if ( IsInvalid )
            {
                return true;
            }

            return k_Kernel32.CloseHandle(handle);
        }
    }
}
