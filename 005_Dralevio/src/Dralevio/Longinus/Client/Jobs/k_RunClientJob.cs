using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>
	/// Starts a program in the console session, visible: Executable (an absolute path) with its
	/// Arguments, in WorkingDirectory (default: the executable's folder); variables in the paths
	/// are expanded.
	/// </summary>
	public class k_RunClientJob : k_ClientJobBase
	{
		public const string JobName = "RunJob";

		private static readonly ILogger s_Logger = LoggerFactory.Default.Create(nameof(k_RunClientJob));
		private readonly IEnvironmentDescription m_Environment;
		private readonly IProcessHelper m_ProcessHelper;

		public k_RunClientJob(IEnvironmentDescription ak_Environment, IProcessHelper ak_ProcessHelper) : base(JobName)
		{
			Requires.NotNull(ak_Environment, nameof(ak_Environment));
			Requires.NotNull(ak_ProcessHelper, nameof(ak_ProcessHelper));
			m_Environment = ak_Environment;
			m_ProcessHelper = ak_ProcessHelper;
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			string ls_Executable = PathHelper.ExpandPath(GetArgumentByName("Executable"), m_Environment);
			if (ls_Executable.Length == 0)
				throw new k_ClientJobException(this, "Executable is missing.", e_JobResult.ParameterMissing);
			if (PathHelper.IsRelativePath(ls_Executable))
				throw new k_ClientJobException(this, "The path of the executable must be absolute.", e_JobResult.PathNotAbsolute);

			string ls_WorkingDirectory = PathHelper.ExpandPath(GetArgumentByName("WorkingDirectory"), m_Environment);
			var lk_StartInfo = new ProcessStartInfo(ls_Executable, GetArgumentByName("Arguments", string.Empty))
			{
				WorkingDirectory = ls_WorkingDirectory.Length > 0 ? ls_WorkingDirectory : Path.GetDirectoryName(ls_Executable)
			};
			using (Process lk_Process = m_ProcessHelper.StartVisibleInConsoleSession(true, lk_StartInfo))
			{
				s_Logger.Info("Started {0} (process {1}).", ls_Executable, lk_Process.Id);
			}

			State = e_JobExecutionState.Finished;
			return Task.FromResult(true);
		}
	}
}
