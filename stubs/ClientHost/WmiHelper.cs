// Stand-in for the host's WMI (IWmiHelper): it answers WQL queries of the namespace root\cimv2,
// "SELECT * | PROPERTY, ... FROM CLASS [WHERE PROPERTY = VALUE [AND ...]]" (= or <>, values quoted
// or not, compared as text without case), from this machine's own data: Win32_OperatingSystem
// (/etc/os-release, the kernel's release, /proc/meminfo, /proc/uptime), Win32_ComputerSystem
// (/sys/class/dmi, /proc/meminfo, /proc/cpuinfo), Win32_Processor (/proc/cpuinfo, one a physical
// id), Win32_LogicalDisk (the mounted drives), Win32_Process (/proc) and Win32_VideoController
// (the monitors of the X display). Another namespace, class, property or form of query is an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dralevio.Longinus.Client.Net;
using SiteKiosk.Remote.Client;
using SiteKiosk.Remote.Client.Instrumentation;
using Instance = System.Collections.Generic.Dictionary<string, object>;

namespace ClientHost
{
	public sealed class WmiHelper : IWmiHelper
	{
		private static readonly Regex Query = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Only =, &lt;&gt; and != between one property and one literal are read, so WQL's &lt;,
		/// &gt;, LIKE, IS NULL, ISA or OR make the query invalid here, where WMI accepts them.
		/// </summary>
		private static readonly Regex Condition = new Regex(@"^(\w+)\s*(=|<>|!=)\s*(?:'([^']*)'|""([^""]*)""|([^\s'""]+))$");
		private readonly Dictionary<string, Func<IEnumerable<Instance>>> mk_Classes;

		public WmiHelper(IMonitorHelper ak_Monitors)
		{
			mk_Classes = new Dictionary<string, Func<IEnumerable<Instance>>>(StringComparer.OrdinalIgnoreCase)
			{
				["Win32_OperatingSystem"] = OperatingSystem,
				["Win32_ComputerSystem"] = ComputerSystem,
				["Win32_Processor"] = Processors,
				["Win32_LogicalDisk"] = LogicalDisks,
				["Win32_Process"] = Processes,
				["Win32_VideoController"] = () => ak_Monitors.GetMonitorInfo().Select((m, i) => new Instance
				{
					["DeviceID"] = "VideoController" + (i + 1),
					["CurrentHorizontalResolution"] = (uint)m.HorizontalResolution,
					["CurrentVerticalResolution"] = (uint)m.VerticalResolution,
					["CurrentBitsPerPixel"] = (uint)m.BitsPerPixel,
					["CurrentRefreshRate"] = (uint)m.RefreshRate
				})
			};
		}

		public IEnumerable<WmiInstanceData> ExecuteQuery(string scope, string queryString, int maxInstanceCount)
		{
			if (!string.Equals(scope, @"root\cimv2", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Invalid namespace");
			Match lk_Query = Query.Match(queryString ?? string.Empty);
			if (!lk_Query.Success)
				throw new ArgumentException("Invalid query");
			string ls_Class = mk_Classes.Keys.FirstOrDefault(k => k.Equals(lk_Query.Groups[2].Value, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Invalid class");
			string[] lk_Selected = lk_Query.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
			Match[] lk_Conditions = lk_Query.Groups[3].Success ? Regex.Split(lk_Query.Groups[3].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(c => Condition.Match(c.Trim())).ToArray() : new Match[0];
			if (lk_Selected.Any(p => p.Length == 0 || (p == "*" && lk_Selected.Length > 1)) || lk_Conditions.Any(c => !c.Success))
				throw new ArgumentException("Invalid query");

			var lk_Result = new List<WmiInstanceData>();
			foreach (Instance lk_Instance in mk_Classes[ls_Class]())
			{
				var lk_Values = new Instance(lk_Instance, StringComparer.OrdinalIgnoreCase);
				// Property names are checked only against the instances this machine yields, so a
				// class with none here returns an empty result for a name WMI would reject; a
				// property that WMI's class has but this instance lacks is an error here.
				if (lk_Selected.Concat(lk_Conditions.Select(c => c.Groups[1].Value)).Any(p => p != "*" && !lk_Values.ContainsKey(p)))
					throw new ArgumentException("Invalid query");
				if (!lk_Conditions.All(c => string.Equals(Text(lk_Values[c.Groups[1].Value]), c.Groups[3].Value + c.Groups[4].Value + c.Groups[5].Value, StringComparison.OrdinalIgnoreCase) == (c.Groups[2].Value == "=")))
					continue;
				if (lk_Result.Count == maxInstanceCount)
					break;
				var lk_Data = new WmiInstanceData { Name = ls_Class };
				foreach (string ls_Name in lk_Selected[0] == "*" ? lk_Instance.Keys.ToArray() : lk_Selected)
				{
					var lk_Property = new WmiPropertyData { Name = lk_Instance.Keys.First(k => k.Equals(ls_Name, StringComparison.OrdinalIgnoreCase)), Type = (int)TypeOf(lk_Values[ls_Name]) };
					lk_Property.Value.Add(Text(lk_Values[ls_Name]));
					lk_Data.Properties.Add(lk_Property);
				}
				lk_Result.Add(lk_Data);
			}
			return lk_Result;
		}

		private static CimType TypeOf(object ak_Value)
		{
			switch (ak_Value)
			{
				// A null value has no type here, whereas WMI gives a property its class's declared
				// type whatever its value.
				case null: return CimType.None;
				case bool _: return CimType.Boolean;
				case uint _: return CimType.UInt32;
				case ulong _: return CimType.UInt64;
				case DateTime _: return CimType.DateTime;
				default: return CimType.String;
			}
		}

		/// <summary>The value as WMI's text: a date in its DMTF form (UTC), a number invariant.</summary>
		private static string Text(object ak_Value)
		{
			if (ak_Value is DateTime lr_Time)
				return lr_Time.ToUniversalTime().ToString("yyyyMMddHHmmss.ffffff'+000'", CultureInfo.InvariantCulture);
			return ak_Value is IFormattable lk_Number ? lk_Number.ToString(null, CultureInfo.InvariantCulture) : ak_Value?.ToString() ?? string.Empty;
		}

		private static IEnumerable<Instance> OperatingSystem()
		{
			string ls_Release = File.Exists("/etc/os-release") ? File.ReadAllText("/etc/os-release") : string.Empty;
			double ld_Uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
			yield return new Instance
			{
				["Caption"] = Regex.Match(ls_Release, "^PRETTY_NAME=\"?([^\"\n]*)", RegexOptions.Multiline).Groups[1].Value,
				["Version"] = File.ReadAllText("/proc/sys/kernel/osrelease").Trim(),
				["CSName"] = Environment.MachineName,
				["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
				["TotalVisibleMemorySize"] = (ulong)PerformanceCounterHelper.ReadMemInfo("MemTotal"),
				["FreePhysicalMemory"] = (ulong)PerformanceCounterHelper.ReadMemInfo("MemAvailable"),
				["LastBootUpTime"] = DateTime.UtcNow.AddSeconds(-ld_Uptime),
				["LocalDateTime"] = DateTime.Now,
				["NumberOfProcesses"] = (uint)PerformanceCounterHelper.ProcessIds().Count()
			};
		}

		private static IEnumerable<Instance> ComputerSystem()
		{
			yield return new Instance
			{
				["Name"] = Environment.MachineName,
				["Manufacturer"] = ReadOrNull("/sys/class/dmi/id/sys_vendor"),
				["Model"] = ReadOrNull("/sys/class/dmi/id/product_name"),
				["TotalPhysicalMemory"] = (ulong)PerformanceCounterHelper.ReadMemInfo("MemTotal") * 1024,
				["NumberOfProcessors"] = (uint)CpuInfo().Select(c => Field(c, "physical id")).Distinct().Count(),
				["NumberOfLogicalProcessors"] = (uint)Environment.ProcessorCount,
				["UserName"] = Environment.UserName
			};
		}

		private static IEnumerable<Instance> Processors()
		{
			return CpuInfo().GroupBy(c => Field(c, "physical id") ?? "0").Select(g => new Instance
			{
				["DeviceID"] = "CPU" + g.Key,
				["Name"] = Field(g.First(), "model name"),
				["Manufacturer"] = Field(g.First(), "vendor_id"),
				["NumberOfCores"] = uint.TryParse(Field(g.First(), "cpu cores"), out uint lu_Cores) ? lu_Cores : (uint)g.Count(),
				["NumberOfLogicalProcessors"] = (uint)g.Count(),
				["CurrentClockSpeed"] = double.TryParse(Field(g.First(), "cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out double ld_MHz) ? (uint)Math.Round(ld_MHz) : (object)null
			});
		}

		private static IEnumerable<Instance> LogicalDisks()
		{
			var lk_Types = new Dictionary<DriveType, uint> { [DriveType.Removable] = 2, [DriveType.Fixed] = 3, [DriveType.Network] = 4, [DriveType.CDRom] = 5 };
			return DriveInfo.GetDrives().Where(d => lk_Types.ContainsKey(d.DriveType) && d.IsReady).Select(d => new Instance
			{
				["DeviceID"] = d.Name,
				["DriveType"] = lk_Types[d.DriveType],
				["FileSystem"] = d.DriveFormat,
				["Size"] = (ulong)d.TotalSize,
				["FreeSpace"] = (ulong)d.AvailableFreeSpace,
				["VolumeName"] = d.VolumeLabel
			});
		}

		private static IEnumerable<Instance> Processes()
		{
			foreach (string ls_Pid in PerformanceCounterHelper.ProcessIds())
			{
				string ls_Name = PerformanceCounterHelper.ReadName(ls_Pid);
				if (ls_Name != null)
					yield return new Instance
					{
						["Name"] = ls_Name,
						["ProcessId"] = uint.Parse(ls_Pid, CultureInfo.InvariantCulture),
						["CommandLine"] = PerformanceCounterHelper.ReadOrEmpty("/proc/" + ls_Pid + "/cmdline").TrimEnd('\0').Replace('\0', ' '),
						["WorkingSetSize"] = (ulong)PerformanceCounterHelper.ReadStatus(ls_Pid, "VmRSS") * 1024
					};
			}
		}

		/// <summary>The blocks of /proc/cpuinfo, one a logical processor.</summary>
		private static IEnumerable<string> CpuInfo()
		{
			return Regex.Split(File.ReadAllText("/proc/cpuinfo"), @"\n\s*\n").Where(b => b.Trim().Length > 0);
		}

		private static string Field(string as_Block, string as_Name)
		{
			Match lk_Field = Regex.Match(as_Block, "^" + as_Name + @"\s*:\s*(.*)$", RegexOptions.Multiline);
			return lk_Field.Success ? lk_Field.Groups[1].Value.Trim() : null;
		}

		private static string ReadOrNull(string as_File) => File.Exists(as_File) ? File.ReadAllText(as_File).Trim() : null;
	}
}
