using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>Starts a program in the console session (declared; what it runs is not written yet).</summary>
	public class k_RunClientJob : k_ClientJobBase
	{
		public const string JobName = "RunJob";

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
			throw new k_ClientJobException(this, "The run job is not written yet.", e_JobResult.ErrorInternal);
		}
	}
}
