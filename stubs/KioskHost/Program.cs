// Stand-in for the kiosk browser, the host program that loads the SiteRemote plug-in (not in the
// first commit): it does the host's part and no more. It creates the plug-in with new (Mono has no
// COM activation), hands it the runtime stand-in (k_Runtime), calls Initialize, Run, Stop and
// Uninitialize and prints the plug-in's status (ISiteRemote). Between Run and Stop it reads
// commands from standard input: "help" lists them. "page" shows the plug-in's page
// (SiteRemote.WizardPage) in a window, as the host's configuration wizard does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PluginBaseLib;
using SiteRemoteDll;

namespace KioskHost
{
    static class Program
    {
        const string Commands = @"log LEVEL TYPE TEXT [NAME=VALUE ...]   write to the log (e.g. log 40 0 disk full)
begin | end                            the screensaver begins or ends
status                                 the plug-in's status
page                                   show the plug-in's page in a window until it is closed
quit                                   Stop and Uninitialize, then exit";

        /// <summary>
        /// KioskHost.exe [INSTALL_DIR] [LANGUAGE]: the host's folder (default: beside the exe) and
        /// its language code (default 1033).
        /// </summary>
        static void Main(string[] args)
        {
            string s_InstallPath = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
            k_Runtime k_Runtime = new k_Runtime(s_InstallPath);
            SiteRemote k_SiteRemote = new SiteRemote();
            IPluginBase k_Plugin = k_SiteRemote;

            Console.WriteLine("Initialize");
            k_Plugin.Initialize(s_InstallPath, k_Runtime, args.Length > 1 ? int.Parse(args[1]) : 1033);
            PrintStatus(k_SiteRemote);
            Console.WriteLine("Run");
            k_Plugin.Run();

            string s_Line;
            while ((s_Line = Console.ReadLine()) != null && s_Line.Trim() != "quit")
            {
                string[] k_Words = s_Line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (k_Words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "log" when k_Words.Length > 3:
                        object k_Parameters = new k_ScriptObject(k_Words.Skip(3).Where(s => s.Contains('=')).Select(s => new KeyValuePair<string, string>(s.Split('=')[0], s.Substring(s.IndexOf('=') + 1))));
                        string s_Text = string.Join(" ", k_Words.Skip(3).Where(s => !s.Contains('=')));
                        k_Runtime.Log.Write(int.Parse(k_Words[2]), short.Parse(k_Words[1]), "KioskHost", s_Text, ref k_Parameters);
                        break;
                    case "begin":
                        Console.WriteLine("screensaver begins");
                        k_Runtime.Saver.Begin();
                        break;
                    case "end":
                        Console.WriteLine("screensaver ends");
                        k_Runtime.Saver.End();
                        break;
                    case "status":
                        PrintStatus(k_SiteRemote);
                        break;
                    case "page":
                        Console.WriteLine("page shown; close its window to go on");
                        using (Form k_Window = new Form { Text = k_SiteRemote.DisplayName })
                        {
                            Control k_Page = (Control)k_SiteRemote.WizardPage;
                            k_Page.Dock = DockStyle.Fill;
                            k_Window.Controls.Add(k_Page);
                            k_Window.ShowDialog();
                        }
                        Console.WriteLine("page closed");
                        break;
                    default:
                        Console.WriteLine(Commands);
                        break;
                }
            }

            Console.WriteLine("Stop");
            k_Plugin.Stop();
            Console.WriteLine("Uninitialize");
            k_Plugin.Uninitialize();
        }

        static void PrintStatus(ISiteRemote ak_SiteRemote)
        {
            Console.WriteLine("{0}: IsServiceAvailable {1}, IsRegistered {2}, UserServiceUrl '{3}', MachineGuid {4}",
                ak_SiteRemote.DisplayName, ak_SiteRemote.IsServiceAvailable, ak_SiteRemote.IsRegistered, ak_SiteRemote.UserServiceUrl, ak_SiteRemote.MachineGuid);
        }
    }
}
