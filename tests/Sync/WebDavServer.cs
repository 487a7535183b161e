using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Sync
{
	/// <summary>
	/// Debian's Apache (package apache2-bin) serving a new temporary folder over WebDAV (mod_dav_fs)
	/// on 127.0.0.1 at a free port, as the team's WebDAV folder. Files named *.slow are sent at
	/// 8 KiB/s (mod_ratelimit); a folder's .htaccess may ask for a login (AllowOverride AuthConfig).
	/// </summary>
	public sealed class WebDavServer : IDisposable
	{
		private readonly Process mk_Apache;

		public WebDavServer()
		{
			string s_Folder = Path.Combine(Path.GetTempPath(), "webdav-" + Guid.NewGuid().ToString("N"));
			Root = Directory.CreateDirectory(Path.Combine(s_Folder, "root")).FullName;
			Directory.CreateDirectory(Path.Combine(s_Folder, "logs"));
			Directory.CreateDirectory(Path.Combine(s_Folder, "lock"));
			// Started by root, Apache serves as www-data, which writes to the folder and its lock database.
			Run("chmod", "a+rwx " + Root + " " + Path.Combine(s_Folder, "lock"));
			Port = WebExpress.WebApplicationTests.FreePort();
			string s_Modules = "/usr/lib/apache2/modules/";
			string s_Config = Path.Combine(s_Folder, "httpd.conf");
			File.WriteAllText(s_Config, string.Join("\n",
				"ServerRoot " + s_Folder, "ServerName 127.0.0.1", "Listen 127.0.0.1:" + Port, "PidFile logs/httpd.pid", "ErrorLog logs/error.log", "User www-data", "Group www-data",
				"LoadModule mpm_event_module " + s_Modules + "mod_mpm_event.so", "LoadModule authz_core_module " + s_Modules + "mod_authz_core.so",
				"LoadModule authz_user_module " + s_Modules + "mod_authz_user.so", "LoadModule authn_core_module " + s_Modules + "mod_authn_core.so",
				"LoadModule authn_file_module " + s_Modules + "mod_authn_file.so", "LoadModule auth_basic_module " + s_Modules + "mod_auth_basic.so",
				"LoadModule dav_module " + s_Modules + "mod_dav.so", "LoadModule dav_fs_module " + s_Modules + "mod_dav_fs.so",
				"LoadModule env_module " + s_Modules + "mod_env.so", "LoadModule ratelimit_module " + s_Modules + "mod_ratelimit.so",
				"DAVLockDB lock/DAVLock", "DocumentRoot " + Root,
				"<Directory " + Root + ">", "Dav On", "AllowOverride AuthConfig", "Require all granted", "</Directory>",
				"<Files \"*.slow\">", "SetOutputFilter RATE_LIMIT", "SetEnv rate-limit 8", "</Files>", string.Empty));
			mk_Apache = Process.Start(new ProcessStartInfo("/usr/sbin/apache2", "-f " + s_Config + " -DFOREGROUND") { UseShellExecute = false });
			for (int i = 0; ; i++)
				try
				{
					using (new TcpClient("127.0.0.1", Port))
						break;
				}
				catch (SocketException) when (i < 100)
				{
					Thread.Sleep(100);
				}
		}

		public int Port { get; }

		/// <summary>The folder the server serves.</summary>
		public string Root { get; }

		public string Url => "http://127.0.0.1:" + Port + "/";

		/// <summary>A folder below the root that the server may write to, with the files given as name and text.</summary>
		public string NewFolder(string as_Name, params string[] ak_Files)
		{
			string s_Folder = Jobs.JobsClient.NewFolder(Root, as_Name, ak_Files);
			Run("chmod", "-R a+rwX " + s_Folder);
			return s_Folder;
		}

		private static void Run(string as_Program, string as_Arguments) => Process.Start(new ProcessStartInfo(as_Program, as_Arguments) { UseShellExecute = false }).WaitForExit();

		public void Dispose()
		{
			Run("kill", "-TERM " + mk_Apache.Id);
			mk_Apache.WaitForExit(10000);
		}
	}
}
