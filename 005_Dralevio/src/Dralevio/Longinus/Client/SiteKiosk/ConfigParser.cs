/*
 * Works out which product feature flags a SiteKiosk JSON configuration enables. The file-path and
 * text entry points reject null or empty input, while the string overload parses its text without
 * that check. Json.NET turns the text into an untyped token, and the private overload reads it
 * through dynamic member access. That overload ORs fixed baseline flags with flags that depend on
 * individual configuration sections.
 */
using Microsoft;
using Newtonsoft.Json;
using Dralevio.Longinus.Common;
using System.IO;

namespace Dralevio.Longinus.Client.SiteKiosk;

public static class ConfigParser
{
    /// <summary>
    /// Reads the features of the current product from the configuration file of the SiteKiosk service.
    /// </summary>
    public static ClientProductFeatures ReadConfiguredFeaturesFromFile(string configFilePath)
    {
        // The path is checked before File.ReadAllText, so an empty path fails here rather than in
        // the file system call.
        Requires.NotNullOrEmpty(configFilePath, nameof(configFilePath));
        return ReadConfiguredFeaturesFromText(File.ReadAllText(configFilePath));
    }

    /// <summary>
    /// Reads the features of the current product from the configuration text of the SiteKiosk service.
    /// </summary>
    public static ClientProductFeatures ReadConfiguredFeaturesFromText(string fileContent)
    {
        Requires.NotNullOrEmpty(fileContent, nameof(fileContent));
        // With no target type, Json.NET returns a token tree (a JObject for a JSON object), so
        // member names below are resolved at runtime.
        dynamic? configurationObject = JsonConvert.DeserializeObject(fileContent);
        // Because the argument is dynamic, the overload is bound at runtime from the token's
        // actual type.
        return ReadConfiguredFeatures(configurationObject);
    }

    public static ClientProductFeatures ReadConfiguredFeatures(string configText)
    {
        dynamic? configurationObject = JsonConvert.DeserializeObject(configText);
        return ReadConfiguredFeatures(configurationObject);
    }

    private static ClientProductFeatures ReadConfiguredFeatures(dynamic configurationObject)
    {
        // These flags are set whatever the configuration contains.
        ClientProductFeatures features = ClientProductFeatures.EnforceDesktopWallpaperSetting | ClientProductFeatures.DisallowLogFilesDeletion | ClientProductFeatures.AllowDisplaySwitching | ClientProductFeatures.EnforceNightlyReboot;
        features |= ClientProductFeatures.ReportedScheduleDetails;
        // "Screenshots": {},
        if (configurationObject.Screenshots != null && configurationObject.Screenshots.Settings != null && configurationObject.Screenshots.Settings.Remote != null && configurationObject.Screenshots.Settings.Remote.Enabled == true)
        {
            // A missing section reads as null, which short-circuits the chain, so an absent
            // section leaves the flag off rather than throwing.
            features |= ClientProductFeatures.AllowScreenshots;
        }
        features |= ClientProductFeatures.AllowVirtualKeyboard;
        features |= ClientProductFeatures.DesktopBackupPrimaryUser;
        // "DesktopCleanup": {},
        if (configurationObject.DesktopCleanup != null && configurationObject.DesktopCleanup.Enabled == true)
        {
            features |= ClientProductFeatures.DesktopCleanupPrimaryUser;
        }
        // "TrayIcon": {},
        if (configurationObject.TrayIcon != null && configurationObject.TrayIcon.Menu != null && configurationObject.TrayIcon.Menu.Enabled == true)
        {
            features |= ClientProductFeatures.AllowTrayIconControl;
        }
        // "BrowserRouting": {},
        if (configurationObject.BrowserRouting != null && configurationObject.BrowserRouting.UrlResponses != null && configurationObject.BrowserRouting.UrlResponses.Enabled == true)
        {
            features |= ClientProductFeatures.AllowUrlOpeningResponses;
        }
        // For example, a configuration containing only "DesktopCleanup": {"Enabled": true} returns
        // the baseline flags plus DesktopCleanupPrimaryUser.
        return features;
    }
}
