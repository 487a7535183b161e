using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    /// <summary>
    /// Handler for OnKeyboardLayoutChange, receiving the layout handle as an int.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ILocaleManagerEvents2_OnKeyboardLayoutChangeEventHandler([In] int ah_KeyboardLayoutHandle);
}
