/*
 * Checks what a running AppsClient puts on its blackboard for a kiosk: the configuration info
 * file, an installed kiosk's configuration text, the product features read from that text, and the
 * sent position. InstallKiosk is passed as the second AppsClient argument, which is handed the
 * locator, so the kiosk folder and KioskPath are in place for the client. The cached-features test
 * seeds a features value in the same way to show that kiosk.json replaces it. Results the client
 * reaches only later are polled with WaitFor.
 */
using System;
using System.IO;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.FileSystem;
using Dralevio.Common.LogMessages;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using Xunit;
using static Tests.Apps.AppsClient;

namespace Tests.Apps
{
	public class KioskTests
	{
		/// <summary>
		/// Written as kiosk.json: remote screenshots on and desktop cleanup off, which the tests
		/// expect as AllowScreenshots set and DesktopCleanupPrimaryUser clear; the content test
		/// also compares this exact text with the blackboard value, so both must change together.
		/// </summary>
		private const string KioskConfig = "{ \"Screenshots\": { \"Settings\": { \"Remote\": { \"Enabled\": true } } }, \"DesktopCleanup\": { \"Enabled\": false } }";

		/// <summary>A kiosk installed in a folder of its own, with its configuration.</summary>
		internal static string InstallKiosk(IServiceLocator ak_Locator)
		{
			// A new GUID folder under the temp path keeps each call apart; the kiosk sits in its
			// "kiosk" subfolder, and that path is returned.
			string s_Kiosk = Path.Combine(Path.GetTempPath(), "kiosk-" + Guid.NewGuid().ToString("N"), "kiosk");
			Directory.CreateDirectory(s_Kiosk);
			File.WriteAllText(Path.Combine(s_Kiosk, "kiosk.json"), KioskConfig);
			// The installed-kiosk test expects the config file manager to report kiosk.json inside
			// this folder.
			ak_Locator.FindThrow<IEditableEnvironmentDescription>().SetEnvironmentVariable("KioskPath", s_Kiosk);
			return s_Kiosk;
		}

		[Fact]
		public void TheConfigurationInfoFileIsOnTheBlackboardForTheServer()
		{
			using (var k_Client = new AppsClient())
			{
				string s_File = k_Client.Find<IConfigFileManager>().GetConfigFile(Machine.IfSConfigurationName).FullFileName;
				var k_Blackboard = k_Client.Find<IBlackboardManager>();
				// Content and file properties are stored under two keys built from the same name.
				Assert.True(k_Blackboard.TryGetValue(CtS.SiteRemote.Config.Files.GetContentKey("ConfigurationInfo"), out string s_Content));
				Assert.Equal(File.ReadAllText(s_File), s_Content);
				Assert.True(k_Blackboard.TryGetValue(CtS.SiteRemote.Config.Files.GetFileInfoKey("ConfigurationInfo"), out r_FileProperties r_File));
				// GetFullPath brings the manager's name into full form before it is compared with
				// FullPath.
				Assert.Equal(Path.GetFullPath(s_File), r_File.FullPath);
			}
		}

		[Fact]
		public void AnInstalledKiosksConfigurationAndItsFeaturesAreOnTheBlackboard()
		{
			string s_Kiosk = null;
			using (var k_Client = new AppsClient(null, l => s_Kiosk = InstallKiosk(l)))
			{
				var k_Blackboard = k_Client.Find<IBlackboardManager>();
				// The features stored under this key must match KioskConfig: screenshots allowed,
				// desktop cleanup off.
				Assert.True(k_Blackboard.TryGetValue(CtS.SiteRemote.Config.Files.GetFeaturesKey("EnforceSiteKioskSettings"), out ClientProductFeatures e_Features));
				Assert.True(e_Features.HasFlag(ClientProductFeatures.AllowScreenshots));
				Assert.False(e_Features.HasFlag(ClientProductFeatures.DesktopCleanupPrimaryUser));
				Assert.True(k_Blackboard.TryGetValue(CtS.SiteRemote.Config.Files.GetContentKey("EnforceSiteKioskSettings"), out string s_Content));
				Assert.Equal(KioskConfig, s_Content);
				Assert.Equal(Path.Combine(s_Kiosk, "kiosk.json"), k_Client.Find<IConfigFileManager>().GetConfigFile("EnforceSiteKioskSettings").FullFileName);
			}
		}

		/// <summary>Features cached on the blackboard before the start give way to those of kiosk.json.</summary>
		[Fact]
		public void CachedFeaturesGiveWayToThoseOfTheKiosksConfiguration()
		{
			string s_Key = CtS.SiteRemote.Config.Files.GetFeaturesKey("EnforceSiteKioskSettings");
			using (var k_Client = new AppsClient(null, l =>
			{
				InstallKiosk(l);
				// Seeds only DesktopCleanupPrimaryUser, the flag that kiosk.json turns off; once
				// that flag is clear, the cached value has been replaced, not merged.
				l.FindThrow<IBlackboardManager>().SetValue(s_Key, ClientProductFeatures.DesktopCleanupPrimaryUser);
			}))
			{
				var e_Features = ClientProductFeatures.None;
				// The condition assigns e_Features through the out parameter, so the assertion
				// below sees the last value read.
				WaitFor(() => k_Client.Find<IBlackboardManager>().TryGetValue(s_Key, out e_Features) && e_Features.HasFlag(ClientProductFeatures.AllowScreenshots), "the features of kiosk.json", 10);
				Assert.False(e_Features.HasFlag(ClientProductFeatures.DesktopCleanupPrimaryUser));
			}
		}

		/// <summary>Both wait for their first round: two minutes. A second kiosk, which only logs its location, sends none.</summary>
		[Fact]
		public void TheKiosksLocationIsSentAndAMissingHeartbeatInItsLogIsAnError()
		{
			using (var k_Client = new AppsClient(null, l =>
			{
				InstallKiosk(l);
				// Both the position update and its logging are switched on here; the second client
				// below switches on only Logging.
				l.FindThrow<IBlackboardManager>().SetValue(k_ClassPath<Local.Client.Geolocation.UpdateLastPosition>.FN, true);
				l.FindThrow<IBlackboardManager>().SetValue(k_ClassPath<Local.Client.Geolocation.Logging>.FN, true);
			}, "52.52;13.405"))
			using (var k_LoggingOnly = new AppsClient(null, l =>
			{
				InstallKiosk(l);
				l.FindThrow<IBlackboardManager>().SetValue(k_ClassPath<Local.Client.Geolocation.Logging>.FN, true);
			}, "52.52;13.405"))
			{
				string s_Position = null;
				WaitFor(() => k_Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<CtS.GeoLocation>.FN, out s_Position), "the position", 150);
				Assert.Contains("\"Latitude\":52.52", s_Position);
				// A type 1022 message must start with the two position values separated by "; ".
				Assert.Contains(k_Client.Messages(), m => m.Type == 1022 && m.Text.StartsWith("52.52; 13.405; "));
				WaitFor(() => Array.Exists(k_Client.Messages(), m => m.Type == 7008 && m.Level == e_LogLevel.Error), "the alert", 30);

				// The logging-only client still logs its position but leaves the GeoLocation key
				// unset; s_Position serves only as the out target.
				WaitFor(() => Array.Exists(k_LoggingOnly.Messages(), m => m.Type == 1022), "the position logged", 30);
				Assert.False(k_LoggingOnly.Find<IBlackboardManager>().TryGetValue(k_ClassPath<CtS.GeoLocation>.FN, out s_Position));
			}
		}
	}
}
