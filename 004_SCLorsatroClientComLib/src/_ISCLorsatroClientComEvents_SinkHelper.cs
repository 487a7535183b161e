/*
 * Connects managed event handlers to the connection point of the unmanaged client's event
 * interface. The provider holds the object's IConnectionPointContainer. On the first subscription
 * it looks up the connection point and creates the sink list. Each add advises a new sink helper
 * and keeps its cookie, and the sink then forwards callbacks to its one delegate. Each remove
 * unadvises the matching sink, and the connection point is released once the last sink is gone.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace SCLorsatroClientComLib;

[ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
public sealed class _ISCLorsatroClientComEvents_SinkHelper : _ISCLorsatroClientComEvents {
    /// <summary>
    /// Each sink holds only one of these two delegates, and the other stays null. Yet every sink is
    /// advised for the whole event interface, so it receives both callbacks.
    /// </summary>
    public _ISCLorsatroClientComEvents_OnNewsReceivedEventHandler m_OnNewsReceivedDelegate;
    public _ISCLorsatroClientComEvents_OnSessionEndEventHandler m_OnSessionEndDelegate;
    public int m_dwCookie;
    public void OnNewsReceived(string as_News) {
        // This null check lets a sink created for session-end ignore news callbacks instead of
        // throwing.
        if (m_OnNewsReceivedDelegate != null) {
            m_OnNewsReceivedDelegate(as_News);
            return;
        }
    }
    public void OnSessionEnd(string as_ClientIp) {
        if (m_OnSessionEndDelegate != null) {
            m_OnSessionEndDelegate(as_ClientIp);
            return;
        }
    }
    internal _ISCLorsatroClientComEvents_SinkHelper() {
        m_dwCookie = 0;
        m_OnNewsReceivedDelegate = null;
        m_OnSessionEndDelegate = null;
    }
}
internal sealed partial class _ISCLorsatroClientComEvents_EventProvider : _ISCLorsatroClientComEvents_Event, IDisposable {
    private IConnectionPointContainer m_ConnectionPointContainer;
    private ArrayList m_aEventSinkHelpers;
    private IConnectionPoint m_ConnectionPoint;
    /// <summary>
    /// Runs from either add accessor whenever no connection point is held, including after the last
    /// sink was removed. It replaces the sink list with an empty one.
    /// </summary>
    private void Init() {
        IConnectionPoint connectionPoint = null;
        Guid eventsGuid;
        byte[] guidBytes = new byte[16];
        guidBytes[0] = 44;
        guidBytes[1] = 114;
        guidBytes[2] = 84;
        guidBytes[3] = 231;
        guidBytes[4] = 188;
        guidBytes[5] = 28;
        guidBytes[6] = 148;
        guidBytes[7] = 74;
        guidBytes[8] = 131;
        guidBytes[9] = 137;
        guidBytes[10] = 193;
        guidBytes[11] = 33;
        guidBytes[12] = 216;
        guidBytes[13] = 13;
        guidBytes[14] = 42;
        guidBytes[15] = 16;
        // The Guid(byte[]) constructor builds the event interface ID from the 16 bytes. A failure
        // HRESULT from FindConnectionPoint surfaces as an exception.
        eventsGuid = new Guid(guidBytes);
        m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out connectionPoint);
        m_ConnectionPoint = connectionPoint;
        m_aEventSinkHelpers = new ArrayList();
    }
    public event _ISCLorsatroClientComEvents_OnNewsReceivedEventHandler OnNewsReceived {
        add {
            // Add and remove both lock on the provider instance, so subscriptions change one at a
            // time.
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _ISCLorsatroClientComEvents_SinkHelper sinkHelper = new _ISCLorsatroClientComEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the sink joins the list, so if it throws, the list is
                // unchanged. Until the delegate is set two lines below, the null check drops any
                // callback that reaches this sink.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnNewsReceivedDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        remove {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    // count is read once, before removal. The loop breaks right after removing, so
                    // the stale count never indexes past the shortened list. With two sinks, a
                    // removal sees count 2 and keeps the connection. Removing the last sink then
                    // sees count 1 and releases it. If no sink matches, nothing is unadvised.
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count) {
                        do {
                            _ISCLorsatroClientComEvents_SinkHelper sinkHelper = (_ISCLorsatroClientComEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sinkHelper.m_OnNewsReceivedDelegate != null && sinkHelper.m_OnNewsReceivedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count > 1) {
                                    break;
                                }
                                // Nulling both fields sends the next add back through Init. A
                                // remove before any add finds the list null and does nothing.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index++;
                        } while (index < count);
                    }
                }
            } finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
    public event _ISCLorsatroClientComEvents_OnSessionEndEventHandler OnSessionEnd {
        add {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint == null) {
                    Init();
                }
                _ISCLorsatroClientComEvents_SinkHelper sinkHelper = new _ISCLorsatroClientComEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnSessionEndDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            } finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        remove {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_aEventSinkHelpers != null) {
                    int count = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count) {
                        do {
                            _ISCLorsatroClientComEvents_SinkHelper sinkHelper = (_ISCLorsatroClientComEvents_SinkHelper)m_aEventSinkHelpers[index];
                            // Matches on the session-end delegate in the same way. Because of the
                            // break, only the first matching subscription is removed per call.
                            if (sinkHelper.m_OnSessionEndDelegate != null && sinkHelper.m_OnSessionEndDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count > 1) {
                                    break;
                                }
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index++;
                        } while (index < count);
                    }
                }
            } finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
    public _ISCLorsatroClientComEvents_EventProvider(object connectionPointContainer) {
        // The cast throws InvalidCastException if the object does not implement
        // IConnectionPointContainer.
        m_ConnectionPointContainer = (IConnectionPointContainer)connectionPointContainer;
    }
    public void Dispose() {
        // Calls Finalize directly, then suppresses finalization so the collector does not run it
        // again.
        Finalize();
        GC.SuppressFinalize(this);
    }
}
