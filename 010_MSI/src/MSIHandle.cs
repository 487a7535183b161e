/*
 * Holds a raw Windows Installer handle and closes it with MsiCloseHandle on Dispose or
 * finalization; only explicit disposal passes the close result to Installer.TR.
 */
using System;
using System.Runtime.InteropServices;

namespace MSI
{
    internal class MSIHandle : IDisposable
    {
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        static extern UInt32 MsiCloseHandle(IntPtr handle);

        IntPtr m_handle = IntPtr.Zero;
        public MSIHandle(IntPtr handle)
        {
            m_handle = handle;
        }

        ~MSIHandle()
        {
            this.Dispose(false);
        }

        public IntPtr Handle
        {
            get { return m_handle; }
            // Setting a new value does not close the previous handle; disposal closes whatever
            // value is held then.
            set { m_handle = value; }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Suppressing finalization here keeps the finalizer from closing this handle
                // again.
                GC.SuppressFinalize(this);

                if (m_handle != IntPtr.Zero)
                    Installer.TR(MsiCloseHandle(m_handle));

                // Zeroing makes a repeated Dispose skip the close.
                m_handle = IntPtr.Zero;
            }
            else if (m_handle != IntPtr.Zero)
                MsiCloseHandle(m_handle);
        }
    }

}
