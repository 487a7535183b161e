// Stand-in for the kiosk host's PluginBaseLib type library: the plug-in interface through which a
// component asks the host for a UI resource (the cash system hands it to the cash devices). Its
// ids are not known; only the members that are called are declared.
namespace PluginBaseLib
{
    public interface IPluginBase2
    {
        /// <summary>
        /// The path of a UI resource such as "Help" in the host's language, falling back to the
        /// given language.
        /// </summary>
        string GetUIResource(string as_Name, int al_FallbackLanguage);
    }
}
