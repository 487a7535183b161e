// Stand-in for the kiosk host's ScreenSaverEvents type library: the screensaver's event interface,
// its delegates, and what a type-library importer generates for it (event interface, sink and
// event provider, see k_EventProvider). The interface's real id is not known; the one below is
// made up for the stand-in.
using System.Runtime.InteropServices;
using SiteKioskRuntimeLib;

namespace ScreenSaverEvents
{
    [Guid("9342BFB8-D978-4487-9A79-77426F6A6301")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IScreenSaverEvents
    {
        void OnScreenSaverBegin();

        void OnScreenSaverEnd();
    }

    [ComVisible(false)]
    public delegate void _IScreenSaverEvents_OnScreenSaverBeginEventHandler();

    [ComVisible(false)]
    public delegate void _IScreenSaverEvents_OnScreenSaverEndEventHandler();

    [ComVisible(false)]
    public interface _IScreenSaverEvents_Event
    {
        event _IScreenSaverEvents_OnScreenSaverBeginEventHandler OnScreenSaverBegin;

        event _IScreenSaverEvents_OnScreenSaverEndEventHandler OnScreenSaverEnd;
    }

    /// <summary>
    /// The object advised at the screensaver's connection point for one handler; it holds one of
    /// the two delegates, so the other event does nothing.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IScreenSaverEvents_SinkHelper : _IScreenSaverEvents
    {
        internal _IScreenSaverEvents_OnScreenSaverBeginEventHandler mk_OnBegin;
        internal _IScreenSaverEvents_OnScreenSaverEndEventHandler mk_OnEnd;

        public void OnScreenSaverBegin()
        {
            mk_OnBegin?.Invoke();
        }

        public void OnScreenSaverEnd()
        {
            mk_OnEnd?.Invoke();
        }
    }

    public sealed class _IScreenSaverEvents_EventProvider : k_EventProvider, _IScreenSaverEvents_Event
    {
        public _IScreenSaverEvents_EventProvider(object ak_ScreenSaver)
            : base(ak_ScreenSaver, typeof(_IScreenSaverEvents).GUID)
        {
        }

        public event _IScreenSaverEvents_OnScreenSaverBeginEventHandler OnScreenSaverBegin
        {
            add { Add(value, new _IScreenSaverEvents_SinkHelper { mk_OnBegin = value }); }
            remove { Remove(value); }
        }

        public event _IScreenSaverEvents_OnScreenSaverEndEventHandler OnScreenSaverEnd
        {
            add { Add(value, new _IScreenSaverEvents_SinkHelper { mk_OnEnd = value }); }
            remove { Remove(value); }
        }
    }
}
