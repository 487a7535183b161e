using System.Runtime.InteropServices;

namespace SiteRemoteDll
{
    /// <summary>
    /// The plug-in's status as the host and its scripts read it: whether the local client answers,
    /// whether this machine is registered with a server, the server's user service address and the
    /// machine's id there.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISiteRemote
    {
        string DisplayName { get; }

        bool IsServiceAvailable { get; }

        bool IsRegistered { get; }

        string UserServiceUrl { get; }

        string MachineGuid { get; }
    }
}
