// Blackboard paths; see k_ClassPath. The roots and the inner classes that are paths themselves
// are abstract classes, so they can stand as type arguments and hold the paths below them.

namespace Dralevio.Longinus.Common.Blackboard
{
	/// <summary>What the client sends to the server.</summary>
	public abstract class CtS
	{
		public abstract class Communication
		{
			/// <summary>
			/// k_ClassPath turns this class into a path: its FullName,
			/// "Dralevio.Longinus.Common.Blackboard.CtS+Communication+ValidateServerCertificate",
			/// loses the namespace and its dot, and each '+' becomes '.', giving
			/// "CtS.Communication.ValidateServerCertificate".
			/// </summary>
			public sealed class ValidateServerCertificate { }
		}

		/// <summary>
		/// The root is part of the path, so this MasterPassword ("CtS.Security.MasterPassword") and
		/// the one under StC are separate keys.
		/// </summary>
		public abstract class Security
		{
			public sealed class MasterPassword { }
		}

		public abstract class VNC
		{
			public abstract class Server
			{
				/// <summary>
				/// Renaming or moving any of these classes changes the key string it stands for.
				/// </summary>
				public sealed class Port { }
				public sealed class Available { }
				public sealed class Password { }
			}
		}

		public abstract class TorrentManager
		{
			public sealed class Port { }
			public sealed class PeerId { }
			public sealed class Torrents { }
		}

		/// <summary>
		/// A class directly under a root gives a two-part path, here "CtS.GeoLocation".
		/// </summary>
		public sealed class GeoLocation { }

		public abstract class SiteRemote
		{
			public abstract class Config
			{
				/// <summary>The configuration files of the monitored applications, by application name.</summary>
				public sealed class Files
				{
					/// <summary>
					/// Each key is the Files prefix, a kind and the application name:
					/// GetFileInfoKey("App") gives "CtS.SiteRemote.Config.Files.FileInfo.App".
					/// </summary>
					public static string GetFileInfoKey(string as_AppName) => k_ClassPath<Files>.FP + "FileInfo." + as_AppName;
					public static string GetSetMethodKey(string as_AppName) => k_ClassPath<Files>.FP + "SetMethod." + as_AppName;
					public static string GetContentKey(string as_AppName) => k_ClassPath<Files>.FP + "Content." + as_AppName;
					public static string GetFeaturesKey(string as_AppName) => k_ClassPath<Files>.FP + "Features." + as_AppName;
				}
			}
		}
	}

	/// <summary>What the server sends to the client.</summary>
	public abstract class StC
	{
		public abstract class Server
		{
			public sealed class Version { }
		}

		public abstract class MachineInfo
		{
			/// <summary>
			/// StC.MachineInfo.Id and Local.MachineInfo.Id are two keys: the one the server sends
			/// and the one kept on the client.
			/// </summary>
			public sealed class Id { }
			public sealed class Name { }
		}

		public abstract class TeamInfo
		{
			public sealed class Name { }
		}

		public abstract class Security
		{
			public sealed class MasterPassword { }
		}

		public abstract class ContentManagement
		{
			/// <summary>
			/// Each sealed leaf is the key of one value; this one gives
			/// "StC.ContentManagement.FileSyncDownloadFromSec".
			/// </summary>
			public sealed class FileSyncDownloadFromSec { }
			public sealed class FileSyncDownloadToSec { }
		}

		public abstract class TorrentManager
		{
			public sealed class Torrents { }
			public sealed class Peers { }
		}

		public abstract class VNC
		{
			/// <summary>
			/// The FP of an abstract path class, for example
			/// k_ClassPath&lt;StC.VNC.Repeater&gt;.FP, is "StC.VNC.Repeater." with the trailing
			/// dot, the prefix of the keys below it.
			/// </summary>
			public abstract class Repeater
			{
				public sealed class ServerWsEndpoint { }
			}
		}
	}

	/// <summary>What stays on the client.</summary>
	public abstract class Local
	{
		/// <summary>
		/// This path has just two parts, "Local.TeamAppRoot".
		/// </summary>
		public sealed class TeamAppRoot { }

		public abstract class MachineInfo
		{
			public sealed class Id { }
		}

		public abstract class Server
		{
			public sealed class Address { }
		}

		public abstract class Client
		{
			public sealed class SessionEvents { }
			public sealed class MaintenanceModeIsOn { }

			public abstract class Geolocation
			{
				public sealed class Logging { }
				public sealed class ProtectionDelta { }
				public sealed class UpdateIntervalInSeconds { }
				public sealed class UpdateLastPosition { }
			}
		}

		public abstract class TorrentManager
		{
			public sealed class Torrents { }
		}

		public abstract class Application
		{
			public sealed class RunningApps { }
			public sealed class RunningTimeStamp { }
			public sealed class SelfServicedRunningApp { }
		}

		public abstract class RemoteClient
		{
			public sealed class IncomingJobs { }
		}

		public abstract class VNC
		{
			/// <summary>
			/// Nesting depth sets the length of the path: TcpListenerPort gives
			/// "Local.VNC.Unwebsockify.TcpListenerPort".
			/// </summary>
			public abstract class Unwebsockify
			{
				public sealed class TcpListenerPort { }
			}
		}
	}
}
