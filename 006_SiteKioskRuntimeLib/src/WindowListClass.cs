/*
 * Wraps a COM window-list object whose methods take a window handle as an int. The methods forward
 * state queries and activate, minimize, maximize, restore and close requests to native code.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    [Guid("C4EC7028-5AA0-4423-9466-6A0FA782D827")]
    [ComSourceInterfaces("SiteKioskRuntimeLib._IWindowListEvents\0\0")]
    public class WindowListClass
      : IWindowList2,
        WindowList,
        _IWindowListEvents_Event
    {
        [DispId(50)]
        public extern virtual bool IsMinimized([In] int ah_Window);

        [DispId(51)]
        public extern virtual bool IsMaximized([In] int ah_Window);

        [DispId(52)]
        public extern virtual void Activate([In] int ah_Window);

        [DispId(53)]
        public extern virtual void Minimize([In] int ah_Window);

        [DispId(54)]
        public extern virtual void Maximize([In] int ah_Window);

        [DispId(55)]
        public extern virtual void Restore([In] int ah_Window);

        [DispId(56)]
        public extern virtual void Close([In] int ah_Window);

        /// <summary>
        /// The DispIds are not contiguous here: 57 is skipped, so late-bound callers must use 58.
        /// </summary>
        [DispId(58)]
        public extern virtual void PerformSessionEndCloses();
    }
}
