/*
 * Reads the host's address and port and one web application's directories from the webExpress
 * configuration section, returning 1 if any part is missing. It copies k_WebApplication's assembly
 * into the site's bin folder and starts the application on a k_WebHost. It then blocks until
 * Ctrl+C or the application's Unloaded event, stops the application and returns 0.
 */
using System;
using System.IO;
using System.Threading;
using Dralevio.WebExpress.Core;
using Dralevio.WebExpress.Core.Configuration;

namespace Dralevio.WebExpress.Host
{
    /// <summary>
    /// Example host: reads the webExpress section of its own .config and serves the one web
    /// application it names until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] as_Args)
        {
            var k_Section = k_WebExpressSection.Default;
            if (k_Section == null || k_Section.WebHost == null || k_Section.WebHost.WebApp == null)
            {
                Console.Error.WriteLine("The .config has no webExpress section with a webHost and a webApp.");
                return 1;
            }

            var k_HostElement = k_Section.WebHost;
            var k_AppElement = k_HostElement.WebApp;
            string s_PhysicalDir = k_AppElement.PhysicalDir;

            // The listener is created inside the application's own domain, which loads its
            // assembly from the site's bin folder.
            CopyToBin(typeof(k_WebApplication).Assembly.Location, s_PhysicalDir);

            var k_Stopped = new ManualResetEvent(false);
            // Setting Cancel keeps the process alive after Ctrl+C, so Main can stop and dispose
            // the application itself.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; k_Stopped.Set(); };

            using (var k_Application = new k_WebApplication(new k_WebHost(k_HostElement.Address, k_HostElement.Port),
                k_AppElement.VirtDir, s_PhysicalDir, k_AppElement.DefUrl))
            {
                // An application that unloads on its own also ends the wait.
                k_Application.Unloaded += (sender, e) => k_Stopped.Set();
                k_Application.Start();
                Console.WriteLine("Serving {0} at {1}", k_Application.PhysicalDir, k_HostElement.AppUrl);
                k_Stopped.WaitOne();
                Console.WriteLine("Stopping.");
                k_Application.Stop();
            }
            return 0;
        }

        private static void CopyToBin(string as_AssemblyPath, string as_PhysicalDir)
        {
            string s_Bin = Path.Combine(as_PhysicalDir, "bin");
            string s_Target = Path.Combine(s_Bin, Path.GetFileName(as_AssemblyPath));
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(s_Bin);
            // Copies only when the target is missing or older than the source, so an up-to-date
            // copy is left as it is.
            if (!File.Exists(s_Target) || File.GetLastWriteTimeUtc(s_Target) < File.GetLastWriteTimeUtc(as_AssemblyPath))
                File.Copy(as_AssemblyPath, s_Target, true);
        }
    }
}
