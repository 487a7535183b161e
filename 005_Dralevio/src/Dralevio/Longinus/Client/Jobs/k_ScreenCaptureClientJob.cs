using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>Sends a picture of the screen (declared; the capture is not written yet).</summary>
	public class k_ScreenCaptureClientJob : k_ClientJobBase
	{
		public const string JobName = "ScreenCaptureJob";

		private readonly IEnvironmentDescription m_Environment;

		public k_ScreenCaptureClientJob(IEnvironmentDescription ak_Environment) : base(JobName)
		{
			Requires.NotNull(ak_Environment, nameof(ak_Environment));
			m_Environment = ak_Environment;
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			throw new k_ClientJobException(this, "The screen capture job is not written yet.", e_JobResult.ErrorInternal);
		}
	}
}
