// Stand-in for what a type-library importer generates for the kiosk host's log events
// (_ILogfile2Events, declared in 006): the event interface, its sink and its event provider, built
// from an ILogfile2 that is a connection point container (see k_EventProvider).
using System;
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public interface _ILogfile2Events_Event
    {
        event _ILogfile2Events_OnMessageEventHandler OnMessage;
    }

    /// <summary>
    /// The object advised at the log's connection point for one handler; the log calls it for each
    /// message it writes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _ILogfile2Events_SinkHelper : _ILogfile2Events
    {
        readonly _ILogfile2Events_OnMessageEventHandler mk_OnMessage;

        internal _ILogfile2Events_SinkHelper(_ILogfile2Events_OnMessageEventHandler ak_OnMessage)
        {
            mk_OnMessage = ak_OnMessage;
        }

        public void OnMessage(int al_SequenceNo, DateTime ad_LocalTime, short aw_UtcOffset, short aw_Type, short aw_Level, string abs_Facility, string abs_Text, ref object ak_Parameters_)
        {
            mk_OnMessage(al_SequenceNo, ad_LocalTime, aw_UtcOffset, aw_Type, aw_Level, abs_Facility, abs_Text, ref ak_Parameters_);
        }
    }

    public sealed class _ILogfile2Events_EventProvider : k_EventProvider, _ILogfile2Events_Event
    {
        public _ILogfile2Events_EventProvider(object ak_Logfile)
            : base(ak_Logfile, typeof(_ILogfile2Events).GUID)
        {
        }

        public event _ILogfile2Events_OnMessageEventHandler OnMessage
        {
            add { Add(value, new _ILogfile2Events_SinkHelper(value)); }
            remove { Remove(value); }
        }
    }
}
