using System;
using System.Windows.Forms;

namespace cct900
{
    /// <summary>
    /// The host's parent window handle as an owner for a Windows Forms dialog.
    /// </summary>
    public class k_HandleWrapper : IWin32Window
    {
        private IntPtr mh_Handle;

        public k_HandleWrapper(IntPtr ah_Handle)
        {
            this.mh_Handle = ah_Handle;
        }

        public IntPtr Handle
        {
            get
            {
                return this.mh_Handle;
            }
        }
    }
}
