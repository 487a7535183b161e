// Stand-in for the event providers that a type-library importer generates for the kiosk host's COM
// event interfaces (tlbimp makes them internal to the interop assembly, so they are written here):
// the part that _ILogfile2Events_EventProvider and ScreenSaverEvents._IScreenSaverEvents_EventProvider
// share. It works through IConnectionPointContainer and IConnectionPoint alone, so an event source
// that implements them in managed code (as the host stand-in's do under Mono, which has no COM)
// raises its events through the same providers as a COM object would.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SiteKioskRuntimeLib
{
    /// <summary>
    /// Finds the source's connection point for the events interface on the first handler. Each
    /// handler gets a sink of its own that is advised there and unadvised when the handler is
    /// removed; after the last one the connection point is let go, and the next handler finds it
    /// again.
    /// </summary>
    public abstract class k_EventProvider : IDisposable
    {
        readonly IConnectionPointContainer mk_Container;
        Guid mk_EventsId;
        IConnectionPoint mk_ConnectionPoint;
        readonly List<KeyValuePair<Delegate, int>> mk_Sinks = new List<KeyValuePair<Delegate, int>>();

        /// <summary>
        /// Throws InvalidCastException when the source is no connection point container.
        /// </summary>
        protected k_EventProvider(object ak_Source, Guid ak_EventsId)
        {
            mk_Container = (IConnectionPointContainer)ak_Source;
            mk_EventsId = ak_EventsId;
        }

        protected void Add(Delegate ak_Handler, object ak_Sink)
        {
            lock (mk_Sinks)
            {
                if (mk_ConnectionPoint == null)
                {
                    mk_Container.FindConnectionPoint(ref mk_EventsId, out mk_ConnectionPoint);
                }
                mk_ConnectionPoint.Advise(ak_Sink, out int i_Cookie);
                mk_Sinks.Add(new KeyValuePair<Delegate, int>(ak_Handler, i_Cookie));
            }
        }

        /// <summary>
        /// Removes the first sink of an equal handler; a handler that was never added changes
        /// nothing.
        /// </summary>
        protected void Remove(Delegate ak_Handler)
        {
            lock (mk_Sinks)
            {
                int i_Index = mk_Sinks.FindIndex(k_Sink => k_Sink.Key.Equals(ak_Handler));
                if (i_Index < 0)
                {
                    return;
                }
                mk_ConnectionPoint.Unadvise(mk_Sinks[i_Index].Value);
                mk_Sinks.RemoveAt(i_Index);
                if (mk_Sinks.Count == 0)
                {
                    Release();
                }
            }
        }

        /// <summary>
        /// Unadvises the sinks that are left and lets the connection point go.
        /// </summary>
        public void Dispose()
        {
            lock (mk_Sinks)
            {
                foreach (KeyValuePair<Delegate, int> k_Sink in mk_Sinks)
                {
                    mk_ConnectionPoint.Unadvise(k_Sink.Value);
                }
                mk_Sinks.Clear();
                Release();
            }
        }

        void Release()
        {
            if (mk_ConnectionPoint != null && Marshal.IsComObject(mk_ConnectionPoint))
            {
                Marshal.ReleaseComObject(mk_ConnectionPoint);
            }
            mk_ConnectionPoint = null;
        }
    }
}
