// Stand-in for the kiosk host's PluginBaseLib type library: the interfaces through which the host
// drives a plug-in and reaches its settings. Their ids are not known; only the members that the
// host stand-in (stubs/KioskHost) calls are declared.
namespace PluginBaseLib
{
    /// <summary>
    /// A plug-in's life cycle: the host initializes it with its install folder, its runtime object
    /// and its language, runs it, stops it and uninitializes it.
    /// </summary>
    public interface IPluginBase
    {
        void Initialize(string as_InstallPath, object ak_Runtime, int ai_LanguageCode);

        void Run();

        void Stop();

        void Uninitialize();
    }

    /// <summary>
    /// The settings object a plug-in hands out (PluginData); the host loads and saves it.
    /// </summary>
    public interface IPluginData
    {
    }

    /// <summary>
    /// The settings object's local part, kept apart from the settings that are shared.
    /// </summary>
    public interface IPluginData2
    {
    }
}
