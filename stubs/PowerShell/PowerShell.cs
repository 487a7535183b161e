// Stand-in for the PowerShell runtime (System.Management.Automation): no PowerShell runs on this
// machine, and the served package is only for compiling against. It takes the scripts the client
// hands it and runs none: Invoke prints and records each script (Scripts) and gives no output, no
// progress and no error, so the job that hands it a script ends as if the script ran.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
	public sealed class PowerShell : IDisposable
	{
		private static readonly List<string> mk_Scripts = new List<string>();

		private PowerShell()
		{
		}

		/// <summary>The scripts handed to Invoke so far, in order.</summary>
		public static string[] Scripts
		{
			get { lock (mk_Scripts) return mk_Scripts.ToArray(); }
		}

		public PSCommand Commands { get; } = new PSCommand();

		public PSDataStreams Streams { get; } = new PSDataStreams();

		public static PowerShell Create() => new PowerShell();

		public Collection<PSObject> Invoke()
		{
			foreach (string ls_Script in Commands.Scripts)
			{
				Console.WriteLine("PowerShell stand-in: script handed on, not run: " + ls_Script);
				lock (mk_Scripts)
					mk_Scripts.Add(ls_Script);
			}
			return new Collection<PSObject>();
		}

		/// <summary>Stops the running Invoke; none runs here.</summary>
		public void Stop()
		{
		}

		public void Dispose()
		{
		}
	}

	public sealed class PSCommand
	{
		internal List<string> Scripts { get; } = new List<string>();

		public PSCommand AddScript(string script)
		{
			Scripts.Add(script);
			return this;
		}
	}

	public sealed class PSDataStreams
	{
		public PSDataCollection<ProgressRecord> Progress { get; } = new PSDataCollection<ProgressRecord>();

		public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
	}

	public sealed class PSDataCollection<T> : Collection<T>
	{
		public event EventHandler<DataAddedEventArgs> DataAdded;
	}

	public sealed class DataAddedEventArgs : EventArgs
	{
	}

	public sealed class PSObject
	{
	}

	public sealed class ProgressRecord
	{
	}

	public sealed class ErrorRecord
	{
		public ErrorDetails ErrorDetails { get; }
	}

	public sealed class ErrorDetails
	{
	}
}
