/*
 * Wraps a COM class whose RefreshData call is forwarded to the native object under dispatch id 50.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    [Guid("4A67A059-2161-41DD-A577-299518785C0B")]
    public class WindowInfoClass : IWindowInfo, WindowInfo
    {
        [DispId(50)]
        public extern virtual void RefreshData();
    }
}
