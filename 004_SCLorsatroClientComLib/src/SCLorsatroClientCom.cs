using System.Runtime.InteropServices;
namespace SCLorsatroClientComLib;

/// <summary>
/// The coclass interface of the client object: the interface a caller names to get
/// SCLorsatroClientComClass together with its events.
/// </summary>
[ComImport,
 Guid("687543B7-BADA-4334-B275-2529CB2FD6F1"),
 CoClass(typeof(SCLorsatroClientComClass))]
public interface SCLorsatroClientCom : ISCLorsatroClientCom2, _ISCLorsatroClientComEvents_Event
{
}

/// <summary>
/// The .NET event form of _ISCLorsatroClientComEvents; _ISCLorsatroClientComEvents_EventProvider
/// implements it over the server's connection point.
/// </summary>
[ComVisible(false),
 ComEventInterface(typeof(_ISCLorsatroClientComEvents), typeof(_ISCLorsatroClientComEvents_EventProvider)),
 TypeLibType(TypeLibTypeFlags.FHidden)]
public interface _ISCLorsatroClientComEvents_Event
{
    event _ISCLorsatroClientComEvents_OnNewsReceivedEventHandler OnNewsReceived;
    event _ISCLorsatroClientComEvents_OnSessionEndEventHandler OnSessionEnd;
}

internal sealed partial class _ISCLorsatroClientComEvents_EventProvider
{
    /// <summary>
    /// Unadvises every sink that is still connected and releases the connection point.
    /// </summary>
#pragma warning disable CS0465
    private void Finalize()
#pragma warning restore CS0465
    {
        System.Threading.Monitor.Enter(this);
        try
        {
            if (m_ConnectionPoint != null)
            {
                foreach (_ISCLorsatroClientComEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
        finally
        {
            System.Threading.Monitor.Exit(this);
        }
    }
}
