/*
 * Main reads the app settings, sets up console logging and blocks on RunAsync. RunAsync fills one
 * service table, starts the scheduler, then runs Machine until the stop task completes, and
 * disposes Machine before stopping the scheduler. The stop task comes from a background thread
 * waiting on Unix signals when running on Mono, and from the console Ctrl+C event elsewhere. An
 * exception from any step leaves Main through GetResult instead of returning an exit code.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common.WcfHost;
using Mono.Unix;
using Mono.Unix.Native;
using SiteKiosk.Remote.Client;
using SiteKiosk.Remote.Client.Instrumentation;
using SiteKiosk.Remote.Client.SiteKiosk;

namespace Dralevio.Longinus.Launcher
{
	/// <summary>
	/// The client program: builds the table of host services, starts Machine with the loader
	/// configuration and runs until Ctrl+C or SIGTERM; then it stops Machine and exits with 0.
	/// </summary>
	public static class Program
	{
		public static int Main()
		{
			ConfigureLogging();
			var lk_Settings = ConfigurationManager.AppSettings;
			// Path.Combine returns an absolute LoaderConfig unchanged and resolves a relative one
			// against the application folder; a missing setting is null and makes it throw.
			string ls_LoaderConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lk_Settings["LoaderConfig"]);
			// Environment variables written as %NAME% are expanded; a missing setting is null and
			// throws here.
			string ls_DataDirectory = Environment.ExpandEnvironmentVariables(lk_Settings["DataDirectory"]);
			// TryParse leaves false when the setting is missing or not a boolean, so VNC is only
			// reported when the value is "true" in any letter case.
			bool.TryParse(lk_Settings["VncAvailable"], out bool lb_VncAvailable);
			// StopRequested runs before RunAsync, so the stop hook is in place before Machine
			// starts; GetAwaiter().GetResult() blocks and rethrows the original exception rather
			// than an AggregateException.
			return RunAsync(ls_LoaderConfig, ls_DataDirectory, () => lb_VncAvailable, StopRequested(), lk_Settings["GeoPosition"], lk_Settings["ServiceBaseAddress"]).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Starts the client with the loader configuration and the data folder, runs until
		/// ak_StopRequested completes and stops it; returns the exit code. as_GeoPosition is the
		/// position the location stand-in reports ("LATITUDE;LONGITUDE"), if any; as_ServiceBaseAddress
		/// is where the client serves its services to the programs of this machine (none if null).
		/// </summary>
		public static async Task<int> RunAsync(string as_LoaderConfig, string as_DataDirectory, Func<bool> ak_VncAvailable, Task ak_StopRequested, string as_GeoPosition = null, string as_ServiceBaseAddress = null)
		{
			ILogger lk_Logger = LoggerFactory.Default.Create(typeof(Program));
			Directory.CreateDirectory(as_DataDirectory);

			var lk_Scheduler = new k_Scheduler();
			var lk_HostServices = new k_GlobalServiceTable();
			// The same scheduler instance is registered and handed to k_Watchdog below.
			lk_HostServices.Register<IScheduler>(lk_Scheduler);
			lk_HostServices.Register<ILocalSettings>(new k_LocalSettings());
			lk_HostServices.Register<IDbFactoryCreator>(new DbFactoryCreator());
			lk_HostServices.Register<IPerformanceCounterHelper>(new ClientHost.PerformanceCounterHelper());
			lk_HostServices.Register<IWatchdog>(new k_Watchdog(lk_Scheduler));
			lk_HostServices.Register<IProcessHelper>(new ClientHost.ProcessHelper());
			lk_HostServices.Register<IOsHelper>(new ClientHost.OsHelper());
			lk_HostServices.Register<ITerminalSessionHelper>(new ClientHost.TerminalSessionHelper());
			lk_HostServices.Register<IGeoCoordinateWatcher>(new ClientHost.GeoCoordinateWatcher(as_GeoPosition));
			lk_HostServices.Register<IScreenshotManager>(new ClientHost.ScreenshotManager());
			// One MonitorHelper instance serves both IMonitorHelper and WmiHelper.
			var lk_Monitors = new ClientHost.MonitorHelper();
			lk_HostServices.Register<IMonitorHelper>(lk_Monitors);
			lk_HostServices.Register<IWmiHelper>(new ClientHost.WmiHelper(lk_Monitors));
			// The service host is registered only when an address is set; a malformed address
			// throws UriFormatException before the scheduler starts.
			if (!string.IsNullOrEmpty(as_ServiceBaseAddress))
				lk_HostServices.Register<IWcfHost>(new k_WcfHost(new Uri(as_ServiceBaseAddress)));
			// The scheduler starts before Machine exists, and the finally below stops it even if
			// Machine's constructor, Start or StopAsync throws.
			lk_Scheduler.Start();
			try
			{
				// The using disposes Machine after StopAsync, or when an exception leaves the
				// block, before the scheduler stops.
				using (var lk_Machine = new Machine(LoggerFactory.Default, lk_HostServices, as_DataDirectory, ak_VncAvailable))
				{
					lk_Machine.Start(as_LoaderConfig);
					lk_Logger.Info("Running until Ctrl+C or SIGTERM.");
					await ak_StopRequested.ConfigureAwait(false);
					lk_Logger.Info("Stopping.");
					await lk_Machine.StopAsync(false).ConfigureAwait(false);
				}
			}
			finally
			{
				lk_Scheduler.Stop();
			}
			lk_Logger.Info("Stopped.");
			// A normal stop always returns 0.
			return 0;
		}

		/// <summary>Completes on Ctrl+C (SIGINT) or SIGTERM.</summary>
		private static Task StopRequested()
		{
			// Without RunContinuationsAsynchronously, the rest of RunAsync may run on whichever
			// thread calls TrySetResult.
			var lk_Stop = new TaskCompletionSource<bool>();
			// Type.GetType("Mono.Runtime") is non-null only under the Mono runtime.
			if (Type.GetType("Mono.Runtime") != null)
				WatchSignals(lk_Stop);
			else
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; lk_Stop.TrySetResult(true); };
			return lk_Stop.Task;
		}

		/// <summary>
		/// NoInlining keeps the Mono.Unix types out of StopRequested's compilation, so runtimes
		/// without them never try to load them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WatchSignals(TaskCompletionSource<bool> ak_Stop)
		{
			UnixSignal[] lk_Signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
			// WaitAny returns on either signal; the thread is a background thread, so it never
			// keeps the process alive.
			new Thread(() => { UnixSignal.WaitAny(lk_Signals); ak_Stop.TrySetResult(true); }) { IsBackground = true }.Start();
		}

		private static void ConfigureLogging()
		{
			var lk_Config = new NLog.Config.LoggingConfiguration();
			var lk_Console = new NLog.Targets.ConsoleTarget("console")
			{
				Layout = "${longdate} ${level:uppercase=true} ${logger:shortName=true}: ${message}${onexception: ${exception}}"
			};
			// Only Info through Fatal reach the console; Debug and Trace are dropped, and
			// ${onexception} adds the exception only when one is logged.
			lk_Config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, lk_Console);
			NLog.LogManager.Configuration = lk_Config;
		}
	}
}
