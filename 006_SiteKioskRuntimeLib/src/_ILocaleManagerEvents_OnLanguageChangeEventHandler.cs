/*
 * Handler for OnLanguageChange, receiving the language id as an int.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComVisible(false)]
    public delegate void _ILocaleManagerEvents_OnLanguageChangeEventHandler([In] int al_LanguageID);
}
