// Stand-in for the kiosk host's SiteKioskRuntimeLib type library: the log file interface that the
// host hands to its plug-ins and cash devices. Its ids are not known; only Write is declared.
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    public interface ILogfile2
    {
        /// <summary>
        /// Writes one line: a message type number, a level, the writer's name and the text, with
        /// optional parameters.
        /// </summary>
        void Write([In] int al_Type, [In] short aw_Level, [MarshalAs(UnmanagedType.BStr), In] string abs_Facility, [MarshalAs(UnmanagedType.BStr), In] string abs_Text, [Optional, In, MarshalAs(UnmanagedType.Struct)] ref object ak_Parameters_);
    }
}
