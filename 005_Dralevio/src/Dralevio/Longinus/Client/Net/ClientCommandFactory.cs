using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft;
using Newtonsoft.Json.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Monitoring;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.Torrent;
using Longinus.Client.Net.WebSockets;
using SiteKiosk.Remote.Client;
using SiteKiosk.Remote.Client.Instrumentation;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>
	/// Builds the commands the client sends to its server, each a JSON-RPC request named after the
	/// command (JobResult, SynchronizeBlackboard, ComponentInfo, DirectoryInfo, DiskInfo, WmiData,
	/// Screenshot, MachineInfo, AppList, FileDownload) that carries its data, gathered when it is built.
	/// </summary>
	public sealed class ClientCommandFactory : IClientCommandFactory
	{
		private readonly ILogger mk_Logger;
		private readonly IScreenshotManager mk_ScreenshotManager;

		/// <summary>None of the commands so far needs the registration or the settings.</summary>
		public ClientCommandFactory(IClientRegistration ak_Registration, ILoggerFactory ak_LoggerFactory, ILocalSettings ak_Settings, IScreenshotManager ak_ScreenshotManager)
		{
			mk_Logger = Requires.NotNull(ak_LoggerFactory, nameof(ak_LoggerFactory)).Create(typeof(ClientCommandFactory));
			mk_ScreenshotManager = ak_ScreenshotManager;
		}

		/// <summary>The job's state and result, to the job's sender.</summary>
		public IClientCommand JobResultClientCommand(IClientJob ak_Job)
		{
			var lk_Data = new JObject
			{
				["jobIdx"] = ak_Job.JobIdx,
				["name"] = ak_Job.Name,
				["state"] = ak_Job.State.ToString(),
				["result"] = ak_Job.Result.ToString(),
				["errorCode"] = ak_Job.ErrorCode,
				["errorMessage"] = ak_Job.ErrorMessage,
				["progress"] = ak_Job.Progress
			};
			return new JsonRpcClientCommand("JobResult", lk_Data, ak_Job.SenderAddress);
		}

		/// <summary>
		/// Sends the client's CtS values of the class and the version of the server's values it
		/// applied last; the server answers {"blackboardId": version, "values": {key: value}}, and
		/// the values are set below as_Root: plain ones as they are, an object below
		/// StC.TorrentManager.Torrents as the torrent task (k_TorrentTask) the torrent manager reads.
		/// </summary>
		public IClientCommand SynchronizeBlackboardClientCommand(IBlackboardManager ak_Blackboard, string as_ClassName, long? al_BlackboardId, string as_Root)
		{
			var lk_Values = new JObject();
			using (IBlackboard lk_Part = ak_Blackboard.Get(k_ClassPath<CtS>.FP + (string.IsNullOrEmpty(as_ClassName) ? string.Empty : as_ClassName + ".")))
			{
				foreach (KeyValuePair<string, r_Expirable> lk_Item in lk_Part)
					lk_Values[lk_Item.Key ?? string.Empty] = ToJson(lk_Item.Value.Value);
			}
			long? ll_Applied;
			using (IBlackboard lk_Root = ak_Blackboard.Get(as_Root))
				ll_Applied = lk_Root.AppliedVersion;
			var lk_Data = new JObject { ["className"] = as_ClassName, ["blackboardId"] = al_BlackboardId, ["appliedVersion"] = ll_Applied, ["values"] = lk_Values };
			return new JsonRpcClientCommand("SynchronizeBlackboard", lk_Data, null, ak_Result =>
			{
				var lk_Answer = ak_Result as JObject;
				using (IBlackboard lk_Root = ak_Blackboard.Get(as_Root))
				{
					foreach (JProperty lk_Value in (lk_Answer?["values"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
						lk_Root.SetValue(lk_Value.Name, lk_Value.Value is JObject lk_Object && (as_Root + lk_Value.Name).StartsWith(k_ClassPath<StC.TorrentManager.Torrents>.FP, StringComparison.Ordinal)
							? lk_Object.ToObject<k_TorrentTask>() : (lk_Value.Value as JValue)?.Value);
					lk_Root.AppliedVersion = (long?)lk_Answer?["blackboardId"] ?? al_BlackboardId;
				}
			});
		}

		/// <summary>
		/// PluginAndAgent: the product and the client's parts (assemblies) whose name holds the
		/// component ("*" all); DesktopManagement: the installed software (the system's package
		/// list) whose name holds it.
		/// </summary>
		public IClientCommand ComponentInfoClientCommand(string as_Component, e_SoftwareQueryType ae_QueryType, IEnvironmentDescription ak_Environment)
		{
			Func<string, bool> lk_Matches = ls_Name => as_Component == "*" || ls_Name.IndexOf(as_Component, StringComparison.OrdinalIgnoreCase) >= 0;
			var lk_Data = new JObject { ["component"] = as_Component, ["queryType"] = ae_QueryType.ToString() };
			if (ae_QueryType == e_SoftwareQueryType.PluginAndAgent)
			{
				lk_Data["product"] = ak_Environment.ExpandUserVariables("$(ProductName)");
				lk_Data["productVersion"] = ak_Environment.ExpandUserVariables("$(ProductVersion)");
				lk_Data["components"] = new JArray(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName()).Where(n => lk_Matches(n.Name))
					.OrderBy(n => n.Name).Select(n => new JObject { ["name"] = n.Name, ["version"] = n.Version?.ToString() }));
			}
			else
			{
				lk_Data["software"] = new JArray(InstalledPackages().Where(p => lk_Matches(p.Key))
					.Select(p => new JObject { ["name"] = p.Key, ["version"] = p.Value }));
			}
			return new JsonRpcClientCommand("ComponentInfo", lk_Data);
		}

		/// <summary>
		/// The entries of the folder that match the mask (Info), with the size and number of files
		/// below each subfolder (Details), or the folder alone with those totals (JustOne). With a
		/// time border t ≠ 0 only entries last written since (t &gt; 0, oldest first) or before
		/// (t &lt; 0, newest first) midnight less |t| seconds; at most countLimit entries (-1: all).
		/// </summary>
		public IClientCommand DirectoryInfoClientCommand(string as_Directory, e_DirectoryInfoDetails ae_Details, string as_SearchMask, long al_TimeBorderInSeconds, long al_CountLimit, CancellationToken ak_Cancel)
		{
			var lk_Directory = new DirectoryInfo(as_Directory);
			if (!lk_Directory.Exists)
				throw new DirectoryNotFoundException("Directory '" + as_Directory + "' not found.");
			IEnumerable<FileSystemInfo> lk_Entries = ae_Details == e_DirectoryInfoDetails.JustOne
				? new FileSystemInfo[] { lk_Directory }
				: lk_Directory.EnumerateFileSystemInfos(string.IsNullOrEmpty(as_SearchMask) ? "*" : as_SearchMask);
			if (al_TimeBorderInSeconds != 0)
			{
				DateTime lr_Border = DateTime.Today.AddSeconds(-Math.Abs(al_TimeBorderInSeconds));
				lk_Entries = al_TimeBorderInSeconds > 0
					? lk_Entries.Where(e => e.LastWriteTime >= lr_Border).OrderBy(e => e.LastWriteTime)
					: (IEnumerable<FileSystemInfo>)lk_Entries.Where(e => e.LastWriteTime < lr_Border).OrderByDescending(e => e.LastWriteTime);
			}
			if (al_CountLimit >= 0)
				lk_Entries = lk_Entries.Take((int)Math.Min(al_CountLimit, int.MaxValue));
			var lk_List = new JArray();
			foreach (FileSystemInfo lk_Entry in lk_Entries)
			{
				ak_Cancel.ThrowIfCancellationRequested();
				var lk_Item = new JObject
				{
					["name"] = lk_Entry.Name,
					["directory"] = lk_Entry is DirectoryInfo,
					["lastWriteUtc"] = lk_Entry.LastWriteTimeUtc,
					["attributes"] = lk_Entry.Attributes.ToString()
				};
				if (lk_Entry is FileInfo lk_File)
					lk_Item["size"] = lk_File.Length;
				else if (ae_Details != e_DirectoryInfoDetails.Info)
				{
					List<FileInfo> lk_Files = FilesBelow((DirectoryInfo)lk_Entry, ak_Cancel);
					lk_Item["size"] = lk_Files.Sum(f => f.Length);
					lk_Item["files"] = lk_Files.Count;
				}
				lk_List.Add(lk_Item);
			}
			var lk_Data = new JObject { ["path"] = lk_Directory.FullName, ["details"] = ae_Details.ToString(), ["searchMask"] = as_SearchMask, ["entries"] = lk_List };
			return new JsonRpcClientCommand("DirectoryInfo", lk_Data);
		}

		/// <summary>The drives that are ready, and with vendor infos the vendor, model and revision of the disks.</summary>
		public IClientCommand DiskInfoClientCommand(bool ab_FetchVendorReleaseInfo)
		{
			var lk_Drives = new JArray(DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => new JObject
			{
				["name"] = d.Name,
				["type"] = d.DriveType.ToString(),
				["format"] = d.DriveFormat,
				["label"] = d.VolumeLabel,
				["totalSize"] = d.TotalSize,
				["freeSpace"] = d.AvailableFreeSpace
			}));
			var lk_Data = new JObject { ["drives"] = lk_Drives };
			if (ab_FetchVendorReleaseInfo)
			{
				const string ls_Disks = "/sys/block";
				lk_Data["disks"] = new JArray((Directory.Exists(ls_Disks) ? Directory.GetDirectories(ls_Disks) : new string[0])
					.Where(d => Directory.Exists(Path.Combine(d, "device"))).Select(d => new JObject
					{
						["name"] = Path.GetFileName(d),
						["vendor"] = ReadText(Path.Combine(d, "device", "vendor")),
						["model"] = ReadText(Path.Combine(d, "device", "model")),
						["revision"] = ReadText(Path.Combine(d, "device", "rev"))
					}));
			}
			return new JsonRpcClientCommand("DiskInfo", lk_Data);
		}

		/// <summary>The instances a WMI query of the job gave; null when they did not change.</summary>
		public IClientCommand WmiDataClientCommand(string as_JobIdx, IEnumerable<WmiInstanceData> ak_Data)
		{
			var lk_Data = new JObject { ["jobIdx"] = as_JobIdx, ["instances"] = ak_Data == null ? JValue.CreateNull() : JToken.FromObject(ak_Data) };
			return new JsonRpcClientCommand("WmiData", lk_Data);
		}

		/// <summary>The picture the screenshot manager takes of the display, as PNG file content (base64), with the display's resolution.</summary>
		public IClientCommand ScreenshotClientCommand(IEnvironmentDescription ak_Environment, int ai_DisplayIdx, ScreenshotProperties ak_Properties, string as_JobIdx)
		{
			mk_ScreenshotManager.SnapScreenshot(ak_Environment, default, default, ai_DisplayIdx, ak_Properties, out string ls_File, out int li_ResolutionX, out int li_ResolutionY);
			byte[] lk_Content;
			try
			{
				lk_Content = File.ReadAllBytes(ls_File);
			}
			finally
			{
				File.Delete(ls_File);
			}
			var lk_Data = new JObject
			{
				["jobIdx"] = as_JobIdx,
				["display"] = ai_DisplayIdx,
				["resolutionX"] = li_ResolutionX,
				["resolutionY"] = li_ResolutionY,
				["name"] = Path.GetFileName(ls_File),
				["content"] = Convert.ToBase64String(lk_Content)
			};
			return new JsonRpcClientCommand("Screenshot", lk_Data);
		}

		/// <summary>The machine: its name, system, product, machine id and monitored applications.</summary>
		public IClientCommand MachineInfoClientCommand(IEnvironmentDescription environment, IEnumerable<k_ApplicationConfiguration> applications, IBlackboardManager blackboard)
		{
			blackboard.TryGetValue(k_ClassPath<Local.MachineInfo.Id>.FN, out int li_MachineId);
			var lk_Data = new JObject
			{
				["computerName"] = environment.ComputerName,
				["machineId"] = li_MachineId,
				["os"] = Environment.OSVersion.ToString(),
				["is64Bit"] = Environment.Is64BitOperatingSystem,
				["processorCount"] = Environment.ProcessorCount,
				["clrVersion"] = Environment.Version.ToString(),
				["product"] = environment.ExpandUserVariables("$(ProductName)"),
				["productVersion"] = environment.ExpandUserVariables("$(ProductVersion)"),
				["applications"] = JToken.FromObject(applications ?? Enumerable.Empty<k_ApplicationConfiguration>())
			};
			return new JsonRpcClientCommand("MachineInfo", lk_Data);
		}

		/// <summary>The monitored applications and their configuration.</summary>
		public IClientCommand AppListClientCommand(IEnumerable<k_ApplicationConfiguration> applications, IEnvironmentDescription environment)
		{
			var lk_Data = new JObject
			{
				["computerName"] = environment.ComputerName,
				["applications"] = JToken.FromObject(applications ?? Enumerable.Empty<k_ApplicationConfiguration>())
			};
			return new JsonRpcClientCommand("AppList", lk_Data);
		}

		/// <summary>
		/// Asks the server for the file of the id from the offset on; it answers {"name": …,
		/// "content": base64}, which is written to a temporary file that the response names.
		/// </summary>
		public IClientCommand FileDownloadClientCommandV1(long al_FileId, long al_Offset, string as_JobIdx, out FileDownloadResponseV1 ak_Response)
		{
			var lk_Response = new FileDownloadResponseV1();
			ak_Response = lk_Response;
			var lk_Data = new JObject { ["fileId"] = al_FileId.ToString("X"), ["offset"] = al_Offset, ["jobIdx"] = as_JobIdx };
			return new JsonRpcClientCommand("FileDownload", lk_Data, null, ak_Result =>
			{
				string ls_File = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				File.WriteAllBytes(ls_File, Convert.FromBase64String((string)ak_Result?["content"] ?? string.Empty));
				lk_Response.DownloadedFileName = ls_File;
			});
		}

		private List<FileInfo> FilesBelow(DirectoryInfo ak_Directory, CancellationToken ak_Cancel)
		{
			var lk_Files = new List<FileInfo>();
			var lk_Folders = new Stack<DirectoryInfo>(new[] { ak_Directory });
			while (lk_Folders.Count > 0)
			{
				ak_Cancel.ThrowIfCancellationRequested();
				DirectoryInfo lk_Folder = lk_Folders.Pop();
				try
				{
					lk_Files.AddRange(lk_Folder.EnumerateFiles());
					foreach (DirectoryInfo lk_Sub in lk_Folder.EnumerateDirectories())
						lk_Folders.Push(lk_Sub);
				}
				catch (Exception x) when (x is UnauthorizedAccessException || x is IOException)
				{
					mk_Logger.Warn("Cannot read {0}: {1}", lk_Folder.FullName, x.Message);
				}
			}
			return lk_Files;
		}

		/// <summary>The packages of the system's package list (dpkg) with their versions.</summary>
		private static IEnumerable<KeyValuePair<string, string>> InstalledPackages()
		{
			const string ls_Status = "/var/lib/dpkg/status";
			if (!File.Exists(ls_Status))
				yield break;
			string ls_Name = null;
			foreach (string ls_Line in File.ReadLines(ls_Status))
			{
				if (ls_Line.StartsWith("Package: ", StringComparison.Ordinal))
					ls_Name = ls_Line.Substring(9);
				else if (ls_Line.StartsWith("Version: ", StringComparison.Ordinal) && ls_Name != null)
					yield return new KeyValuePair<string, string>(ls_Name, ls_Line.Substring(9));
			}
		}

		private static string ReadText(string as_File) => File.Exists(as_File) ? File.ReadAllText(as_File).Trim() : null;

		private static JToken ToJson(object ak_Value)
		{
			try
			{
				return ak_Value == null ? JValue.CreateNull() : JToken.FromObject(ak_Value);
			}
			catch (Exception)
			{
				return ak_Value.ToString();
			}
		}
	}
}
