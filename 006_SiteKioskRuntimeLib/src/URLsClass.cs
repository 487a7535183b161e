/*
 * Declares a runtime wrapper for the COM class identified by its Guid, so creating it with new
 * asks COM for that class. Every member is extern, so each call goes to the native object and no
 * .NET logic runs. The members of IURLs, IURLs2 and IURLs3 are implemented explicitly and can be
 * reached only through a cast to that interface. GetURLByName and GetPhoneAppCall are public. All
 * strings cross the boundary as BSTRs.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("1F2813B1-E705-454E-BDAF-1FFA08EAD28E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class URLsClass : IURLs4, URLs, IURLs, IURLs2, IURLs3
    {
        /// <summary>
        /// DispId 50 is the id that late-bound callers use. This public method serves callers that
        /// have no explicit GetURLByName of their own, while calls through IURLs2 or IURLs3 reach
        /// their explicit members below.
        /// </summary>
        [DispId(50)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string GetURLByName([MarshalAs(UnmanagedType.BStr), In] string as_URLName);

        /// <summary>
        /// Marshalled like GetURLByName, with an In-only BSTR argument and a BSTR return, so any
        /// checking of the number happens in the native object.
        /// </summary>
        [DispId(51)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string GetPhoneAppCall([MarshalAs(UnmanagedType.BStr), In] string pPhoneNumer);

        /// <summary>
        /// Only getters are declared, so these properties are read-only through each interface.
        /// Each interface version repeats them as separate explicit members, because explicit
        /// implementations are bound per interface.
        /// </summary>
        extern string IURLs.BusyAnim { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.StartPage { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.SessionStartPage { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.Applications { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.Email { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.Search { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.MediaMail { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.Logout { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs.NavError { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.BusyAnim { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.StartPage { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.SessionStartPage { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.Applications { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.Email { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.Search { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.MediaMail { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.Logout { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs2.NavError { [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Favorites first appears at IURLs2, so the IURLs block above lacks it.
        /// </summary>
        extern string IURLs2.Favorites { [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// This is the explicit entry for callers holding an IURLs2 reference, and it is separate
        /// from the public GetURLByName.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string IURLs2.GetURLByName([MarshalAs(UnmanagedType.BStr), In] string as_URLName);

        extern string IURLs3.BusyAnim { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.StartPage { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.SessionStartPage { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.Applications { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.Email { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.Search { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.MediaMail { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.Logout { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.NavError { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.Favorites { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [return: MarshalAs(UnmanagedType.BStr)]
        extern string IURLs3.GetURLByName([MarshalAs(UnmanagedType.BStr), In] string as_URLName);

        /// <summary>
        /// EmailForm and EmailWebLinks appear only in the IURLs3 block, beyond the properties that
        /// IURLs2 lists.
        /// </summary>
        extern string IURLs3.EmailForm { [return: MarshalAs(UnmanagedType.BStr)] get; }

        extern string IURLs3.EmailWebLinks { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
