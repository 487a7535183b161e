// Stand-in for the host's performance counters (the Windows counters behind
// IPerformanceCounterHelper): it reads this machine's own figures from /proc. Counters, by
// category\counter[instance]: Processor\% Processor Time[_Total | CPU number],
// Memory\Available MBytes[""], Process\% Processor Time[name], Process\Working Set[name]
// (the processes of that name summed). Instance "*" expands to the instances there are now.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dralevio.Longinus.Client.PerformanceSystem;
using SiteKiosk.Remote.Client;

namespace ClientHost
{
	public sealed class PerformanceCounterHelper : IPerformanceCounterHelper
	{
		public k_CounterBase CreateCounter(long id, ICounterDefinition definition)
		{
			string ls_Instance = definition.InstanceName;
			switch (definition.CategoryName + "\\" + definition.CounterName)
			{
				case "Processor\\% Processor Time":
					return new k_ProcCounter(id, definition, true, () => ReadCpu(ls_Instance == "_Total" ? "cpu" : "cpu" + ls_Instance));
				case "Memory\\Available MBytes":
					return new k_ProcCounter(id, definition, false, () => new[] { ReadMemInfo("MemAvailable") / 1024 });
				case "Process\\% Processor Time":
					return new k_ProcCounter(id, definition, true, () => new[] { Processes(ls_Instance).Sum(p => ReadProcessTicks(p)), ReadCpu("cpu")[1] / Math.Max(1, Cpus().Count()) });
				case "Process\\Working Set":
					return new k_ProcCounter(id, definition, false, () => new[] { Processes(ls_Instance).Sum(p => ReadStatus(p, "VmRSS")) * 1024 });
				default:
					throw new ArgumentException("No such counter on this machine: " + definition);
			}
		}

		public ICounterDefinition[] ExpandCounterDefinition(ICounterDefinition counterDefinition)
		{
			IEnumerable<string> lk_Instances;
			switch (counterDefinition.CategoryName)
			{
				case "Processor":
					lk_Instances = new[] { "_Total" }.Concat(Cpus().Select(c => c.Substring(3)));
					break;
				case "Memory":
					lk_Instances = new[] { string.Empty };
					break;
				case "Process":
					lk_Instances = ProcessIds().Select(ReadName).Where(n => n != null).Distinct();
					break;
				default:
					throw new ArgumentException("No such category on this machine: " + counterDefinition.CategoryName);
			}
			return lk_Instances.Select(i => (ICounterDefinition)k_CounterDefinition.CloneInstance(counterDefinition, i)).ToArray();
		}

		/// <summary>Nothing is held open between readings.</summary>
		public void CloseSharedResources()
		{
		}

		/// <summary>The busy and the total time of the CPU line ("cpu" or "cpuN") of /proc/stat, in clock ticks.</summary>
		private static double[] ReadCpu(string as_Line)
		{
			string[] lk_Fields = File.ReadLines("/proc/stat").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				.FirstOrDefault(f => f[0] == as_Line) ?? throw new InvalidOperationException("No CPU " + as_Line);
			double[] lk_Ticks = lk_Fields.Skip(1).Take(8).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
			double ld_Total = lk_Ticks.Sum();
			return new[] { ld_Total - lk_Ticks[3] - lk_Ticks[4], ld_Total };
		}

		private static IEnumerable<string> Cpus()
		{
			return File.ReadLines("/proc/stat").Select(l => l.Split(' ')[0]).Where(n => n.StartsWith("cpu") && n.Length > 3);
		}

		internal static double ReadMemInfo(string as_Name)
		{
			return ReadValue(File.ReadLines("/proc/meminfo"), as_Name);
		}

		private static double ReadValue(IEnumerable<string> ak_Lines, string as_Name)
		{
			string ls_Line = ak_Lines.FirstOrDefault(l => l.StartsWith(as_Name + ":")) ?? throw new InvalidOperationException("No value " + as_Name);
			return double.Parse(ls_Line.Substring(as_Name.Length + 1).Trim().Split(' ')[0], CultureInfo.InvariantCulture);
		}

		internal static IEnumerable<string> ProcessIds()
		{
			return Directory.EnumerateDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit));
		}

		internal static string ReadName(string as_Pid)
		{
			try
			{
				return File.ReadAllText("/proc/" + as_Pid + "/comm").TrimEnd('\n');
			}
			catch (IOException)
			{
				return null;
			}
		}

		/// <summary>The processes of the name; none is an error, as for a counter instance that does not exist.</summary>
		private static List<string> Processes(string as_Name)
		{
			List<string> lk_Pids = ProcessIds().Where(p => ReadName(p) == as_Name).ToList();
			return lk_Pids.Count > 0 ? lk_Pids : throw new InvalidOperationException("No process " + as_Name);
		}

		/// <summary>User and system time of the process (fields 14 and 15 of /proc/PID/stat), in clock ticks.</summary>
		private static double ReadProcessTicks(string as_Pid)
		{
			string ls_Stat = ReadOrEmpty("/proc/" + as_Pid + "/stat");
			string[] lk_Fields = ls_Stat.Substring(ls_Stat.LastIndexOf(')') + 2).Split(' ');
			return lk_Fields.Length < 13 ? 0 : double.Parse(lk_Fields[11], CultureInfo.InvariantCulture) + double.Parse(lk_Fields[12], CultureInfo.InvariantCulture);
		}

		internal static double ReadStatus(string as_Pid, string as_Name)
		{
			string[] lk_Lines = ReadOrEmpty("/proc/" + as_Pid + "/status").Split('\n');
			return lk_Lines.Any(l => l.StartsWith(as_Name + ":")) ? ReadValue(lk_Lines, as_Name) : 0;
		}

		/// <summary>The file's text; empty if the process ended meanwhile.</summary>
		internal static string ReadOrEmpty(string as_File)
		{
			try
			{
				return File.ReadAllText(as_File);
			}
			catch (IOException)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// A counter over a reading: the value itself, or for a rate the percentage that the first
		/// figure grew of what the second grew since the reading before (0 at the first reading).
		/// </summary>
		private sealed class k_ProcCounter : k_CounterBase
		{
			private readonly bool mb_Rate;
			private readonly Func<double[]> mk_Read;
			private bool mb_Initialized;
			private double[] mk_Last;

			public k_ProcCounter(long al_Idx, ICounterDefinition ak_Definition, bool ab_Rate, Func<double[]> ak_Read)
				: base(al_Idx, ak_Definition)
			{
				mb_Rate = ab_Rate;
				mk_Read = ak_Read;
			}

			public override bool IsInitialized => mb_Initialized;

			/// <summary>Reads once, so a counter that cannot be read here fails now.</summary>
			public override void Initialize()
			{
				mk_Read();
				mb_Initialized = true;
			}

			public override float NextValue()
			{
				double[] lk_Now = mk_Read();
				double[] lk_Last = mk_Last ?? lk_Now;
				mk_Last = lk_Now;
				if (!mb_Rate)
					return (float)lk_Now[0];
				double ld_Span = lk_Now[1] - lk_Last[1];
				return ld_Span <= 0 ? 0f : (float)(100 * (lk_Now[0] - lk_Last[0]) / ld_Span);
			}
		}
	}
}
