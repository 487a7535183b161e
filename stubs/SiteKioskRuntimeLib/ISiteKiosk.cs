// Stand-in for the kiosk host's SiteKioskRuntimeLib type library: the runtime object that the host
// hands to its plug-ins, and its configuration. Their ids are not known; only the members that are
// called are declared.
namespace SiteKioskRuntimeLib
{
    public interface ISiteKiosk
    {
        /// <summary>
        /// The host's log (an ILogfile2 and the source of _ILogfile2Events).
        /// </summary>
        object Logfile { get; }

        /// <summary>
        /// The host's screensaver, the source of ScreenSaverEvents._IScreenSaverEvents.
        /// </summary>
        object ScreenSaver { get; }
    }

    public interface ISiteKiosk3
    {
        /// <summary>
        /// The configuration the host runs with (an IConfiguration2).
        /// </summary>
        object Config { get; }
    }

    public interface ISiteKiosk5
    {
        /// <summary>
        /// The path of a UI resource such as "help" in the host's language, falling back to the
        /// given language.
        /// </summary>
        string GetUIResource(string as_Name, int al_FallbackLanguage);
    }

    public interface IConfiguration2
    {
        /// <summary>
        /// The path of the configuration file.
        /// </summary>
        string Path { get; }
    }

    /// <summary>
    /// Levels of the host's log messages (a short number; higher is more severe).
    /// </summary>
    public enum LogLevel : short
    {
        Error = 40
    }

    /// <summary>
    /// Types of the host's log messages. The number of a type is not known.
    /// </summary>
    public enum LogMessageType : short
    {
        LM_Startup = 1
    }
}
