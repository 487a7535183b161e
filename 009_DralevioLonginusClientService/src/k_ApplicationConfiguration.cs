using System;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Service
{
	[ConfigurationElement]
	public class k_ApplicationConfiguration
	{
		#region constructors
		/// <summary>
		/// These defaults apply to any property the configuration omits, so an absent element still
		/// yields a runnable entry.
		/// </summary>
		public k_ApplicationConfiguration()
		{
			// Applications are started unless the configuration sets Start to false.
			this.Start = true;
			this.StartTopMost = false;
			this.StartMaximized = false;
			// -1 is the default for both restart-check values, the same value the property
			// summaries document.
			this.RestartCheckTimeInS = -1;
			this.MinFailuresInTime = -1;
			this.ScrSvrForUsage = false;
			// Session messages are sent by default; set false to keep an application from
			// receiving them.
			this.SendSessionCommands = true;
		}
		#endregion
		#region configuration
		/// <summary>
		/// Name to show in taskbar
		/// </summary>
		[ConfigurationProperty("Name")]
		public String Name { get; set; }
		/// <summary>
		/// The executable to start
		/// </summary>
		[ConfigurationProperty("Executable")]
		public String Executable { get; set; }
		/// <summary>
		/// Parameters to pass to the executable
		/// </summary>
		[ConfigurationProperty("Arguments")]
		public String Arguments { get; set; }
		/// <summary>
		/// Show the window top most
		/// </summary>
		[ConfigurationProperty("StartTopMost")]
		public Boolean StartTopMost { get; set; }
		/// <summary>
		/// Start the application maximized
		/// </summary>
		[ConfigurationProperty("StartMaximized")]
		public Boolean StartMaximized { get; set; }
		/// <summary>
		/// Start this application
		/// </summary>
		[ConfigurationProperty("Start")]
		public Boolean Start { get; set; }
		/// <summary>
		/// The delay in seconds of the restart check routine.
		/// Default: -1
		/// </summary>
		[ConfigurationProperty("RestartCheckTimeInS")]
		public int RestartCheckTimeInS { get; set; }
		/// <summary>
		/// The maximum of failures within the given time
		/// Default: -1
		/// </summary>
		[ConfigurationProperty("MinFailuresInTime")]
		public int MinFailuresInTime { get; set; }
		/// <summary>
		/// Use this application as screen for usage
		/// </summary>
		[ConfigurationProperty("ScrSvrForUsage")]
		public Boolean ScrSvrForUsage { get; set; }
		/// <summary>
		/// Send session messages to the application
		/// </summary>
		[ConfigurationProperty("SendSessionCommands")]
		public Boolean SendSessionCommands { get; set; }
		#endregion
	}
}
